/*
 * Adds to the core app contract what the SQLite part needs: version, machine, Windows service and
 * self-hosted API settings, the fiscal number, and licence state with its settings and checker. It
 * also redeclares SageControllers with new, so the SQLite lists are seen through this interface.
 */
using System.Collections.Generic;
using VelvaTo.Core.Models;
using VelvaTo.SQLite.Controllers;

namespace VelvaTo.SQLite.Interfaces
{
    /// <summary>
    /// The SQLite application as its controllers, views and utilities see it.
    /// </summary>
    public interface ISmartApp : Core.Interfaces.ISmartApp
    {
        string _appVersion { get; set; }
        object Parameters { get; set; }
        string _machineID { get; set; }
        string _serviceName { get; set; }
        List<string> _serviceDependencies { get; set; }
        bool SelfHostAPI { get; set; }
        int _apiPort { get; set; }
        string _apiProtocol { get; set; }
        string _fiscalNumber { get; set; }
        Engine Engine { get; set; }
        bool IsInitialized { get; }
        bool LicenseIsBeingChecked { get; set; }
        bool SageApiNeedsRestart { get; set; }
        License License { get; set; }
        LicenseSettings LicenseSettings { get; set; }
        ILicensing<License> Licensing { get; set; }
        new ISageControllers SageControllers { get; set; }
    }
}
