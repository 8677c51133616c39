using System.Collections.Generic;
using VelvaTo.Core.Models;
using VelvaTo.XD.Controllers;

namespace VelvaTo.XD.Interfaces
{
    /// <summary>
    /// The XD SmartApp as its controllers see it; it is also the Core ISmartApp, so it can be
    /// handed to Core controllers as it is.
    /// </summary>
    public interface ISmartApp : VelvaTo.Core.Interfaces.ISmartApp
    {
        new ISageControllers SageControllers { get; set; }
        Engine Engine { get; set; }
        string _appVersion { get; set; }
        string _serviceName { get; set; }
        List<string> _serviceDependencies { get; set; }
        string _licenseKey { get; set; }
        SmartApp.SageProduct _sageProduct { get; set; }
        string _sageCompanyID { get; set; }
        string _pathToLicense { get; set; }
        string _machineID { get; set; }
        string _fiscalNumber { get; set; }
        bool SelfHostAPI { get; set; }
        int _apiPort { get; set; }
        string _apiProtocol { get; set; }
        List<License> License { get; set; }
        LicenseSettings LicenseSettings { get; set; }
    }
}
