using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Timers;
using NLog;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Models;
using VelvaTo.XD.Controllers;
using VelvaTo.XD.Utilities;

namespace VelvaTo.XD
{
    /// <summary>
    /// The XD connector: reads its configuration, opens the XD company through the Engine, checks
    /// the licence and, when both are valid, builds the back-office controllers and the Web API.
    /// </summary>
    public class SmartApp : VelvaTo.Core.SmartApp, VelvaTo.XD.Interfaces.ISmartApp, VelvaTo.Core.Interfaces.ISmartApp
    {
        public string _appName { get; set; }
        public string _appVersion { get; set; }
        public string _serviceName { get; set; }
        public List<string> _serviceDependencies { get; set; }
        public string _licenseKey { get; set; }
        public SageProduct _sageProduct { get; set; }
        public string _sageCompanyID { get; set; }
        public string _pathToLicense { get; set; }
        public string _machineID { get; set; }
        public string _fiscalNumber { get; set; }
        public bool SelfHostAPI { get; set; }
        public int _apiPort { get; set; }
        public string _apiProtocol { get; set; }
        public bool Debug { get; set; }
        public bool displayErrors { get; set; } = true;
        public List<string> xAPIKeys { get; set; } = new List<string>();

        public Logger Logger { get; set; } = LogManager.GetCurrentClassLogger();
        public IDTO DTO { get; set; }
        public Engine Engine { get; set; }
        public LogController LogController { get; set; }
        public ConfigController Config { get; set; }
        public Interfaces.ILicensing<License> Licensing { get; set; }
        public ISettingsController Settings { get; set; }
        public WebAPIController WebAPI { get; set; }
        public List<License> License { get; set; } = new List<License>();
        public LicenseSettings LicenseSettings { get; set; }
        public Interfaces.ISageControllers SageControllers { get; set; }

        /// <summary>
        /// Assigning through the Core interface casts to the XD interface.
        /// </summary>
        VelvaTo.Core.Interfaces.ISageControllers VelvaTo.Core.Interfaces.ISmartApp.SageControllers { get => SageControllers; set => SageControllers = (Interfaces.ISageControllers)value; }

        public bool IsValidConfig { get; set; } = true;
        public bool IsValidLicense { get; set; }

        /// <summary>
        /// True only when both the configuration and the licence are valid.
        /// </summary>
        public bool IsInitialized => IsValidConfig && IsValidLicense;

        public event EventHandler ShutdownApplication;

        public void Init(SmartAppInitParameters smartAppInitParameters)
        {
            if (smartAppInitParameters == null)
                throw new ArgumentNullException(nameof(smartAppInitParameters));

            Init(smartAppInitParameters.AppName, smartAppInitParameters.AppVersion, smartAppInitParameters.Extensibility, smartAppInitParameters.CanShowMessages);
        }

        public void Init(string appName, string appVersion, bool extensibility, bool canShowMessages = true)
        {
            _appName = appName;
            _appVersion = appVersion;
            Engine = new Engine(this);

            // File logging comes first, so failures before the database is open are recorded.
            LogController = new LogController(this);
            LogController.SetupNLog();
            LogController.DoConfigNLogWriteToFile();

            DTO = new SQLUtility(this);

            // Without extensibility the configuration is read and the XD company opened here; with
            // it, the host has opened the company already.
            if (!extensibility)
            {
                Config = new ConfigController(this);
                Config.Init(canShowMessages);
            }

            if (IsValidConfig)
                InitXD(canShowMessages);

            // This holder and Shared.SmartApp are set before the Web API starts, so its first
            // requests find this instance.
            UnityController.SmartApp = this;
            if (IsInitialized)
            {
                SageControllers = new SageControllers(this);
                Shared.SmartApp = this;

                if (SelfHostAPI)
                    WebAPI = new WebAPIController(this);
            }

            if (!extensibility)
            {
                // The licence is checked again periodically, one check at a time.
                Engine.LicenseCheckTimer.Elapsed += (sender, e) =>
                {
                    Engine.LicenseCheckTimer.Stop();
                    Engine.LicenseCheck();
                    Engine.LicenseCheckTimer.Start();
                };
                Engine.LicenseCheckTimer.Start();
            }

            UnityController.RegisterTypes();
        }

        private void InitXD(bool canShowMessages)
        {
            try
            {
                // An app without an entry in the licence table cannot run.
                LicenseSettings = LicenseUtility.LicenseSettings.FirstOrDefault(x => x.AppName == _appName);
                if (LicenseSettings == null)
                {
                    Logger.Error(VelvaTo.Core.Localization.Global.ErrorAppLicenseNotFound.Replace("{AppName}", _appName));
                    ShutdownApplication?.Invoke(this, EventArgs.Empty);
                    return;
                }

                // Values set by the caller or the ini file win over the licence table's.
                if (_apiPort == 0)
                    _apiPort = LicenseSettings.WebAPIPort;
                if (string.IsNullOrEmpty(_apiProtocol))
                    _apiProtocol = LicenseSettings.WebAPIProtocol;

                if (!new SQLUtility(this).CreateUXSDTables())
                {
                    Logger.Info($"Closing {GetType().Name}::{MethodBase.GetCurrentMethod().Name}");
                    ShutdownApplication?.Invoke(this, EventArgs.Empty);
                    return;
                }

                LogController.DoConfigNLogWriteToDatabase();
                LogController.RegisterExceptionHandlers();
                LogController.DeleteOldLogsIfDue();

                Licensing = new LicensingController(this, canShowMessages);
                Licensing.Init(true, false);

                Settings = new SettingsController(this);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception inside try-catch block at SmartApp::InitXD");
            }
            finally
            {
                Logger.Info("InitXD Completed");
            }
        }
    }
}
