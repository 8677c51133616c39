/*
 * Loads settings from an INI file into the shared application object and checks them through the
 * engine. When the check fails, it either lets the user edit the settings in a dialog or raises an
 * event and stops. Init drives the cycle: GetLocalConfig fills Parameters and the other fields,
 * then Verify passes Parameters to Engine.Initialize, and only an OK status counts as valid.
 * SetLocalConfig writes values back to the same INI store that GetLocalConfig reads.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Security.AccessControl;
using System.Windows.Forms;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Localization;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLite.Interfaces;
using VelvaTo.SQLite.Models;
using VelvaTo.SQLite.Views;

namespace VelvaTo.SQLite.Controllers
{
    public class ConfigController
    {
        private readonly ISmartApp _smartApp;
        public ConfigController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        /// <summary>
        /// The event is static, so every instance shares one handler list; Init raises it, with the
        /// controller as sender, when verification fails and messages are turned off.
        /// </summary>
        public static event EventHandler LicenseExpired;

        private bool _isValidConfig;
        public bool IsValidConfig
        {
            get { return _isValidConfig; }
            set { _isValidConfig = value; }
        }

        public void Init(bool canShowMessages = true)
        {
            // Read-and-verify repeats until the config is valid; if IsValidConfig is already true,
            // the body never runs and nothing is verified. A dialog result other than OK or Cancel
            // loops back and reads the INI again.
            while (!IsValidConfig)
            {
                try
                {
                    GetLocalConfig();
                    if (Verify(_smartApp.Parameters).Status != HttpStatusCode.OK)
                    {
                        if (canShowMessages)
                        {
                            var result = new ConfigView(_smartApp).ShowDialog();
                            // An OK dialog marks the config valid and ends the loop without a
                            // further Verify call.
                            IsValidConfig = result == DialogResult.OK;

                            if (result == DialogResult.Cancel)
                                break;
                        }
                        else
                        {
                            _smartApp.Logger.Info(GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
                            LicenseExpired?.Invoke(this, EventArgs.Empty);
                            break;
                        }
                    }
                    else
                        IsValidConfig = true;
                }
                catch (Exception e)
                {
                    _smartApp.Logger.Error(e, Global.ExceptionMessagePrefix + GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
                    // Any exception, whether from reading, verifying or the dialog, ends the loop
                    // with IsValidConfig still false.
                    break;
                }
            }

            // This copy runs on every exit path, so the application sees false after a cancel, a
            // failed silent check or an exception.
            _smartApp.IsValidConfig = IsValidConfig;
        }

        public void GetLocalConfig()
        {
            var iniController = IniFileController.GetInstance();

            var conf = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            // The INI is seeded from the executable's configuration file only for keys whose INI
            // value is null or empty, so values already in the INI win.
            conf.AppSettings.Settings.AllKeys.ToList().ForEach(
                key =>
                {
                    if(String.IsNullOrEmpty(iniController.Read(key)))
                    {
                        iniController.Write(key, conf.AppSettings.Settings[key].Value);
                    }
                });

            _smartApp.Parameters = new ConfigParameters
            {
                PathToDatabase = iniController.Read("Key1")
            };

            _smartApp._machineID = iniController.Read("Key2");
            _smartApp._serviceName = iniController.Read("Key13");
            // This is a comma-separated list with empty entries dropped, so "A,,B" gives [A, B]; a
            // null read leaves the list null.
            _smartApp._serviceDependencies = iniController.Read("Key14")?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            Boolean.TryParse(iniController.Read("Key19"), out bool selfHostApi);
            _smartApp.SelfHostAPI = selfHostApi;

            // A missing or non-numeric port keeps the previous _apiPort, whereas Key19 and Key32
            // fall back to false when they don't parse.
            if (Int32.TryParse(iniController.Read("Key20"), out int apiPort))
            {
                _smartApp._apiPort = apiPort;
            }

            if (!String.IsNullOrEmpty(iniController.Read("Key21")))
            {
                _smartApp._apiProtocol = iniController.Read("Key21");
            }

            var apiKey = iniController.Read("Key31");
            // The check keeps repeated calls from adding the same key twice.
            if (!_smartApp.xAPIKeys.Contains(apiKey))
            {
                _smartApp.xAPIKeys.Add(apiKey);
            }

            Boolean.TryParse(iniController.Read("Key32"), out bool debug);
            _smartApp.Debug = debug;
        }

        public static void SetLocalConfig(object parameters, string serviceName = null, List<string> serviceDependencies = null)
        {
            var iniController = IniFileController.GetInstance();
            // This cast throws InvalidCastException unless parameters is a ConfigParameters.
            var p = (ConfigParameters)parameters;
            iniController.Write("Key22", p.DatabaseType.ToString());
            iniController.Write("Key1", p.PathToDatabase);
            
            // A null argument leaves the stored value untouched; the joined dependency list is
            // split on commas by GetLocalConfig.
            if(serviceName != null) iniController.Write("Key13", serviceName);
            if (serviceDependencies != null) iniController.Write("Key14", String.Join(Global.StringComma, serviceDependencies));           
        }

        public SmartResponse Verify(object parameters)
        {
            return _smartApp.Engine.Initialize(parameters);
        }
    }
}
