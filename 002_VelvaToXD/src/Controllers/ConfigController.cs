/*
 * Loads the application's settings from an INI store, seeded from the executable's appSettings,
 * into the shared ISmartApp object and checks the license through its engine. Init repeats
 * GetLocalConfig then Verify until verification answers OK. When that fails it shows the
 * ConfigView dialog if messages may be shown, or raises the static LicenseExpired event if they
 * may not. SetLocalConfig writes the four license values both to the INI store and to ISmartApp.
 * ISmartApp is the shared state: these methods read or write its underscore fields, and Init
 * copies its outcome into ISmartApp.IsValidConfig.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Reflection;
using VelvaTo.Core;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Lib.Classes;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using VelvaTo.XD.Views;
using XDPeople.GC.Core;

namespace VelvaTo.XD.Controllers
{
    public class ConfigController
    {
        private readonly ISmartApp SmartApp;
        /// <summary>
        /// Ends the loop in Init; if it is already true when Init is called, Init skips reading and
        /// verifying and only copies true into ISmartApp.
        /// </summary>
        public bool IsValidConfig { get; set; }
        public ConfigController(ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
        }
        /// <summary>
        /// Static, so a handler attached once hears it from every instance; raised only by Init
        /// when verification fails and no dialog may be shown.
        /// </summary>
        public static event EventHandler LicenseExpired;
        public void Init(bool canShowMessages = true)
        {
            // Each pass re-reads the INI store, so values saved through ConfigView are picked up
            // on the next pass. The loop ends on an OK verification, an OK or Cancel dialog
            // result, a failure with messages off, or any exception, which is logged at Info
            // level.
            while (!IsValidConfig)
            {
                try
                {
                    GetLocalConfig();
                    SmartResponse response = this.Verify(this.SmartApp._sageProduct,
                                                             this.SmartApp._sageCompanyID,
                                                             this.SmartApp._pathToLicense,
                                                             this.SmartApp._machineID);

                    if (response.Status != HttpStatusCode.OK)
                    {
                        if (canShowMessages)
                        {
                            System.Windows.Forms.DialogResult result = new ConfigView(this.SmartApp).ShowDialog();
                            // An OK dialog result ends the loop without calling Verify again; any
                            // result other than OK or Cancel leads to another read-and-verify
                            // pass.
                            IsValidConfig = (result == System.Windows.Forms.DialogResult.OK);

                            if (result == System.Windows.Forms.DialogResult.Cancel)
                            {
                                break;
                            }
                        }
                        else
                        {
                            this.SmartApp.Logger.Info("Shutting down at " + this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
                            LicenseExpired?.Invoke(this, EventArgs.Empty);
                            break;
                        }
                    }
                    else if (response.Status == HttpStatusCode.OK)
                    {
                        IsValidConfig = true;
                    }
                }
                catch (Exception ex)
                {
                    this.SmartApp.Logger.Info("Failed: " + this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name + " " + ex.Message);
                    break;
                }
            }

            this.SmartApp.IsValidConfig = IsValidConfig;
        }
        public void GetLocalConfig()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            IniFileController iniFile = IniFileController.GetInstance();

            // INI values take precedence: each appSettings key is copied in only while its INI
            // value is null or empty, so the executable's config acts as a default.
            config.AppSettings.Settings.AllKeys.ToList().ForEach(key =>
            {
                if (string.IsNullOrEmpty(iniFile.Read(key)))
                {
                    iniFile.Write(key, config.AppSettings.Settings[key].Value);
                }
            });

            SmartApp.SageProduct sageProduct;
            // A failed parse leaves the enum's default value; the bool reads below likewise fall
            // back to false.
            Enum.TryParse(iniFile.Read("SageProduct"), out sageProduct);
            this.SmartApp._sageProduct = sageProduct;
            this.SmartApp._sageCompanyID = iniFile.Read("SageCompanyID");
            this.SmartApp._pathToLicense = iniFile.Read("PathToLicense");
            this.SmartApp._machineID = iniFile.Read("MachineID");

            bool _selfHostapi;
            bool.TryParse(iniFile.Read("SelfHostAPI"), out _selfHostapi);
            this.SmartApp.SelfHostAPI = _selfHostapi;

            int _apiport;
            // Port, protocol and license key are assigned only when present and parseable,
            // otherwise ISmartApp keeps its earlier values.
            if (int.TryParse(iniFile.Read("APIPort"), out _apiport))
                this.SmartApp._apiPort = _apiport;

            if (!string.IsNullOrEmpty(iniFile.Read("APIProtocol")))
                this.SmartApp._apiProtocol = iniFile.Read("APIProtocol");

            var apiKey = iniFile.Read("X-API-KEYS");
            // A single key is read and appended once, so later Init passes add no duplicate.
            if (!this.SmartApp.xAPIKeys.Contains(apiKey) && !string.IsNullOrEmpty(apiKey)) 
                this.SmartApp.xAPIKeys.Add(apiKey);

            bool _debug;
            bool.TryParse(iniFile.Read("Debug"), out _debug);
            this.SmartApp.Debug = _debug;

            if (!string.IsNullOrEmpty(iniFile.Read("LicenseKey")))
                this.SmartApp._licenseKey = iniFile.Read("LicenseKey");

            // Changes the working directory of the whole process, affecting every relative path
            // resolved afterwards.
            if (!string.IsNullOrEmpty(iniFile.Read("CurrentDirectory")))
                System.Environment.CurrentDirectory = iniFile.Read("CurrentDirectory");

            this.SmartApp._serviceName = iniFile.Read("ServiceName");
            // A value of "A,,B" yields ["A","B"]; if the read yields null, the list is null.
            this.SmartApp._serviceDependencies = iniFile.Read("ServiceDependencies")?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Persists to the INI store first, then updates memory; it does not verify.
        /// </summary>
        public void SetLocalConfig(SmartApp.SageProduct sageProduct, string sageCompanyID, string pathToLicense, string machineID)
        {
            IniFileController iniFile = IniFileController.GetInstance();

            iniFile.Write("SageProduct", sageProduct.ToString());
            iniFile.Write("SageCompanyID", sageCompanyID);
            iniFile.Write("PathToLicense", pathToLicense);
            iniFile.Write("MachineID", machineID);

            this.SmartApp._sageProduct = sageProduct;
            this.SmartApp._sageCompanyID = sageCompanyID;
            this.SmartApp._pathToLicense = pathToLicense;
            this.SmartApp._machineID = machineID;
        }

        public SmartResponse Verify(SmartApp.SageProduct sageProduct, string sageCompanyID, string pathToLicense = "", string machineID = "")
        {
            SmartResponse response = new SmartResponse();

            // Without a license path the engine is never called and the NotFound status makes Init
            // treat the configuration as invalid.
            if (string.IsNullOrEmpty(pathToLicense))
            {
                response.Status = System.Net.HttpStatusCode.NotFound;
            }
            else if (!string.IsNullOrEmpty(pathToLicense))
            {
                // An empty or null machine ID is replaced by the fixed string "999" before the
                // engine call.
                response = this.SmartApp.Engine.Initialize(sageProduct, sageCompanyID, pathToLicense, string.IsNullOrEmpty(machineID) ? "999" : machineID, false);
            }

            return response;
        }
    }
}
