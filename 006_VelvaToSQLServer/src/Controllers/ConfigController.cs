/*
 * Loads database and service settings from an INI store, first seeding missing keys from the
 * executable's app settings. It checks them by initializing the app's engine. Init repeats load
 * and verify until the engine answers OK: it lets the user edit settings in a dialog when messages
 * are allowed, and otherwise raises LicenseExpired and gives up. GetLocalConfig fills the shared
 * ISmartApp fields the rest of the program reads, and SetLocalConfig writes connection values back
 * to the same INI store.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLServer.Interfaces;
using VelvaTo.SQLServer.Models;
using VelvaTo.SQLServer.Views;

namespace VelvaTo.SQLServer.Controllers
{
    public class ConfigController
    {
        #region Public Events
        /// <summary>
        /// Static, so subscribers hear from every ConfigController instance; it is raised only from
        /// Init, when dialogs are disabled and verification fails.
        /// </summary>
        public static event EventHandler LicenseExpired;
        #endregion

        #region Public Properties
        public bool IsValidConfig
        { get; set; }
        #endregion

        #region Private Properties
        private readonly ISmartApp _app;
        #endregion

        #region Constructors
        public ConfigController(ISmartApp smartApp)
        {
            _app = smartApp;
        }
        #endregion


        #region Public methods
        /// <summary>
        /// Loops until verified. A dialog result other than OK or Cancel reloads and verifies
        /// again, while OK is taken as valid without another Verify call.
        /// </summary>
        public void Init(bool canShowMessages = true)
        {
            while (!IsValidConfig)
            {
                try
                {
                    // Reloads on every pass so that values the dialog saved are picked up before
                    // verifying.
                    GetLocalConfig();
                    if (Verify(_app.Parameters).Status != System.Net.HttpStatusCode.OK)
                    {
                        if (canShowMessages)
                        {
                            var result = new ConfigView(_app).ShowDialog();
                            IsValidConfig = result == DialogResult.OK;
                            if (result == DialogResult.Cancel)
                            {
                                break;
                            }
                        }
                        else
                        {
                            _app.Logger.Info("Failed: " + GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
                            LicenseExpired?.Invoke(this, EventArgs.Empty);
                            break;
                        }
                    }
                    else
                    {
                        IsValidConfig = true;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends the loop with IsValidConfig still false.
                    _app.Logger.Info("Failed: " + GetType().Name + "." + MethodBase.GetCurrentMethod().Name + " " + ex.Message);
                    break;
                }
            }
            // Copied to the app even when the check failed, so the app reflects a failed check
            // too.
            _app.IsValidConfig = IsValidConfig;
        }
        public void GetLocalConfig()
        {
            var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var iniFile = IniFileController.GetInstance();
            // Only keys the INI store lacks or holds empty are copied from app settings, so INI
            // values take precedence over the config file.
            configFile.AppSettings.Settings.AllKeys.ToList().ForEach(key =>
            {
                if (string.IsNullOrEmpty(iniFile.Read(key)))
                {
                    iniFile.Write(key, configFile.AppSettings.Settings[key].Value);
                }
            });
            _app.Parameters = new ConfigParameters()
            {
                Database = iniFile.Read(ConfigParameters.COLUMN_DATABASE),
                Password = iniFile.Read(ConfigParameters.COLUMN_PASSWORD),
                Server = iniFile.Read(ConfigParameters.COLUMN_SERVER),
                Username = iniFile.Read(ConfigParameters.COLUMN_USERNAME),
                UseWindowsAuth = bool.TryParse(iniFile.Read(ConfigParameters.COLUMN_USEWINDOWSAUTH), out var windowsAuth) && windowsAuth
            };
            _app._machineID = iniFile.Read(ConfigParameters.COLUMN_MACHINEID);
            _app._serviceName = iniFile.Read(ConfigParameters.COLUMN_SERVICENAME);
            // For example, "svcA,,svcB" becomes [svcA, svcB], and a null read leaves the list
            // null.
            _app._serviceDependencies = iniFile.Read(ConfigParameters.COLUMN_SERVICEDEPENDENCIES)?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            _ = bool.TryParse(iniFile.Read(ConfigParameters.COLUMN_SELFHOSTAPI), out var _selfhostapi);
            _app.SelfHostAPI = _selfhostapi;
            // Port and protocol keep their prior values when the INI entry is invalid or empty.
            if (int.TryParse(iniFile.Read(ConfigParameters.COLUMN_APIPORT), out var apiPort))
            {
                _app._apiPort = apiPort;
            }
            if (!string.IsNullOrEmpty(iniFile.Read(ConfigParameters.COLUMN_APIPROTOCOL)))
            {
                _app._apiProtocol = iniFile.Read(ConfigParameters.COLUMN_APIPROTOCOL);
            }

            var _apiKey = iniFile.Read(ConfigParameters.COLUMN_APIKEY);
            // Adds the key only once, so repeated loads do not duplicate it.
            if (!_app.xAPIKeys.Contains(_apiKey))
            {
                _app.xAPIKeys.Add(_apiKey);
            }

            var _b = bool.TryParse(iniFile.Read(ConfigParameters.COLUMN_DEBUG), out var bool_debug);
            _app.Debug = bool_debug;
        }
        /// <summary>
        /// Always writes the connection values, but writes service name and dependencies only when
        /// given. Dependencies are joined as "svcA,svcB" to match the comma split in
        /// GetLocalConfig. The cast fails unless parameters is a ConfigParameters.
        /// </summary>
        public static void SetLocalConfig(object parameters, string serviceName = null, List<string> serviceDependencies = null) {
            var iniFile = IniFileController.GetInstance();
            var _param = (ConfigParameters)parameters;
            iniFile.Write(ConfigParameters.COLUMN_DATABASETYPE, _param.DatabaseType.ToString());
            iniFile.Write(ConfigParameters.COLUMN_DATABASE, _param.Database);
            iniFile.Write(ConfigParameters.COLUMN_PASSWORD, _param.Password);
            iniFile.Write(ConfigParameters.COLUMN_SERVER, _param.Server);
            iniFile.Write(ConfigParameters.COLUMN_USERNAME, _param.Username);
            iniFile.Write(ConfigParameters.COLUMN_USEWINDOWSAUTH, _param.UseWindowsAuth.ToString());
            if (serviceName != null) iniFile.Write(ConfigParameters.COLUMN_SERVICENAME, serviceName);
            if (serviceDependencies != null) iniFile.Write(ConfigParameters.COLUMN_SERVICEDEPENDENCIES, string.Join(",", serviceDependencies));
        }
        /// <summary>
        /// The engine's Initialize result decides validity; Init treats any status other than OK as
        /// failure.
        /// </summary>
        public SmartResponse Verify(object parameters) {
            return _app.Engine.Initialize(parameters);
        }
        #endregion

    }
}
