/*
 * Loads Oracle connection settings and app options from an INI file, after first filling its empty
 * entries from the exe's appSettings. Everything read is copied onto the shared ISmartApp. The
 * settings are then checked by initializing the app's engine. GetLocalConfig must run before
 * Verify, because Verify uses the Parameters it fills. On failure, Init either shows a
 * configuration dialog or raises LicenseExpired. SetLocalConfig writes connection settings back to
 * the same INI file.
 */
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Enums;
using VelvaTo.Core.Utilities;
using VelvaTo.Oracle.Interfaces;
using VelvaTo.Oracle.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HttpStatusCode = System.Net.HttpStatusCode;
using DatabaseTypeUniversal = VelvaTo.Core.Enums.Enums.DatabaseTypeUniversal;
using VelvaTo.Oracle.Utilities;
using VelvaTo.Oracle.Views;
using NLog;

namespace VelvaTo.Oracle.Controllers
{
    public class ConfigController
    {
        private readonly ISmartApp _smartApp;
        /// <summary>
        /// Static, so subscribers hear it from any instance. It is raised only when verification
        /// fails while messages are suppressed.
        /// </summary>
        public static event EventHandler LicenseExpired;

        public ConfigController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        private bool _isValidConfig = false;

        public bool IsValidConfig
        {
            get => _isValidConfig;
            set => _isValidConfig = value;
        }

        /// <summary>
        /// Repeats load-and-verify until the config is valid. With messages allowed, a failed check
        /// opens ConfigView. OK ends the loop as valid without another Verify, Cancel ends it as
        /// invalid, and any other result reloads and verifies again. Without messages, a failed
        /// check logs, raises LicenseExpired and stops. Any exception logs and stops, keeping the
        /// current flag.
        /// </summary>
        public void Init(bool canShowMessages = true)
        {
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

                            IsValidConfig = (result == DialogResult.OK);
                            if (result == DialogResult.Cancel)
                                break;
                        }
                        else
                        {
                            _smartApp.Logger.Info("Invalid or Expired License for " + GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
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
                    _smartApp.Logger.Info("Failed: " + GetType().Name + "." + MethodBase.GetCurrentMethod().Name + " " + ex.Message);
                    break;
                }
            }

            // Copies the outcome to the app so it is set even when the loop ended early.
            _smartApp.IsValidConfig = IsValidConfig;
        }



        /// <summary>
        /// Every appSettings key whose INI value is empty is written into the INI file. An INI
        /// value therefore wins over app.config, and app.config only fills gaps.
        /// </summary>
        public void GetLocalConfig()
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var iniFile = IniFileController.GetInstance();

            config.AppSettings.Settings.AllKeys.ToList().ForEach(x =>
            {
                if (string.IsNullOrEmpty(iniFile.Read(x)))
                {
                    iniFile.Write(x, config.AppSettings.Settings[x].Value);
                }
            });

            _smartApp.Parameters = ReadConfigParameters(iniFile);
            _smartApp._machineID = iniFile.Read(nameof(_smartApp._machineID));
            _smartApp._serviceName = iniFile.Read(nameof(_smartApp._serviceName));
            // A comma list such as "svcA,,svcB" gives two entries. A null read leaves the list
            // null through ?. instead of throwing.
            _smartApp._serviceDependencies = iniFile.Read(nameof(_smartApp._serviceDependencies))?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // A missing or unparseable value leaves selfHost false.
            bool.TryParse(iniFile.Read(nameof(_smartApp.SelfHostAPI)), out var selfHost);
            _smartApp.SelfHostAPI = selfHost;
            // Port and protocol keep their current values when the INI entry is missing, empty or
            // not a number.
            if (int.TryParse(iniFile.Read(nameof(_smartApp._apiPort)), out var apiPort))
                _smartApp._apiPort = apiPort;
            if (!string.IsNullOrEmpty(iniFile.Read(nameof(_smartApp._apiProtocol))))
                _smartApp._apiProtocol = iniFile.Read(nameof(_smartApp._apiProtocol));
            var apikey = iniFile.Read(nameof(_smartApp.xAPIKeys));
            // The INI key is added only once, so repeated calls do not duplicate it.
            if (!_smartApp.xAPIKeys.Contains(apikey))
                _smartApp.xAPIKeys.Add(apikey);
            bool.TryParse(iniFile.Read(nameof(_smartApp.Debug)), out var debug);
            _smartApp.Debug = debug;
        }

        /// <summary>
        /// DatabaseType is always Oracle, whatever the INI file holds. Port falls back to 1521 when
        /// it is missing or not an integer: "abc" gives 1521.
        /// </summary>
        public static ConfigParameters ReadConfigParameters(IniFileController iniFile)
        {
            var parameters = new ConfigParameters()
            {
                DatabaseType = DatabaseTypeUniversal.Oracle,
                Host = iniFile.Read(nameof(ConfigParameters.Host)),
                Port = int.TryParse(iniFile.Read(nameof(ConfigParameters.Port)), out int port) ? port : 1521,
                OracleServiceName = iniFile.Read(nameof(ConfigParameters.OracleServiceName)),
                DataSource = iniFile.Read(nameof(ConfigParameters.DataSource)),
                Username = iniFile.Read(nameof(ConfigParameters.Username)),
                Password = iniFile.Read(nameof(ConfigParameters.Password)),
                Schema = iniFile.Read(nameof(ConfigParameters.Schema)),
            };

            return parameters;
        }

        /// <summary>
        /// parameters must be a ConfigParameters, or the cast throws InvalidCastException. Service
        /// name and dependencies are written only when supplied. Dependencies are joined with
        /// commas, the format GetLocalConfig splits.
        /// </summary>
        public static void SetLocalConfig(object parameters, string serviceName = null, List<string> serviceDependencies = null)
        {
            var iniFile = IniFileController.GetInstance();
            var dbParameters = (ConfigParameters)parameters;

            iniFile.Write(nameof(ConfigParameters.DatabaseType), $"{DatabaseTypeUniversal.Oracle}");
            iniFile.Write(nameof(ConfigParameters.Host), dbParameters.Host);
            iniFile.Write(nameof(ConfigParameters.Port), $"{dbParameters.Port}");
            iniFile.Write(nameof(ConfigParameters.OracleServiceName), dbParameters.OracleServiceName);
            iniFile.Write(nameof(ConfigParameters.DataSource), dbParameters.DataSource);
            iniFile.Write(nameof(ConfigParameters.Username), dbParameters.Username);
            iniFile.Write(nameof(ConfigParameters.Password), dbParameters.Password);
            iniFile.Write(nameof(ConfigParameters.Schema), dbParameters.Schema);
            if (serviceName != null)
                iniFile.Write(nameof(ISmartApp._serviceName), $"{serviceName}");
            if (serviceDependencies != null)
                iniFile.Write(nameof(ISmartApp._serviceDependencies), $"{string.Join(",", serviceDependencies)}");
        }

        /// <summary>
        /// Init treats any status from the engine's Initialize other than OK as a failed config.
        /// </summary>
        public SmartResponse Verify(object parameters)
        {
            return _smartApp.Engine.Initialize(parameters);
        }
    }
}
