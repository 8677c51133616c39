using System.Collections.Generic;
using VelvaTo.Core.Models;
using VelvaTo.SQLServer.Controllers;

namespace VelvaTo.SQLServer.Interfaces
{
    /// <summary>
    /// The SQL Server app as its controllers, filters and views see it; every such app is also a
    /// Core app.
    /// </summary>
    public interface ISmartApp : VelvaTo.Core.Interfaces.ISmartApp
    {
        string _appVersion { get; set; }
        string _apiProtocol { get; set; }
        int _apiPort { get; set; }
        string _fiscalNumber { get; set; }
        string _machineID { get; set; }
        string _serviceName { get; set; }
        List<string> _serviceDependencies { get; set; }
        object Parameters { get; set; }
        bool SelfHostAPI { get; set; }
        bool IsInitialized { get; }
        bool LicenseIsBeingChecked { get; set; }
        bool SageApiNeedsRestart { get; set; }
        Engine Engine { get; set; }
        License License { get; set; }
        LicenseSettings LicenseSettings { get; set; }
        ILicensing<License> Licensing { get; set; }
        new ISageControllers SageControllers { get; set; }
    }
}
