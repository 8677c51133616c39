using System;
using System.IO;
using System.Net;
using MySqlConnector;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using XDPeople.Data;
using XDPeople.Utils;
using SystemSettings = VelvaTo.Core.Models.SystemSettings;
using Timer = System.Timers.Timer;

namespace VelvaTo.XD.Controllers
{
    /// <summary>
    /// Opens the XD company database and holds the licence check timer.
    /// </summary>
    public class Engine
    {
        private readonly ISmartApp _smartApp;

        public Engine(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        /// <summary>
        /// Checks the licence every 15 minutes.
        /// </summary>
        public Timer LicenseCheckTimer { get; set; } = new Timer(900000);

        public SystemSettings SystemSettings { get; set; } = new SystemSettings();

        /// <summary>
        /// Opens the company: the XD licence file must exist, and the company ID names the
        /// company database on the server the ini file gives (Server, Username, Password).
        /// </summary>
        public SmartResponse Initialize(SmartApp.SageProduct sageProduct, string companyID, string pathToLicense, string machineID, bool canShowMessages)
        {
            if (string.IsNullOrWhiteSpace(pathToLicense) || !File.Exists(pathToLicense))
                return new SmartResponse { Status = HttpStatusCode.NotFound, Data = "XD licence file not found: " + pathToLicense };
            if (string.IsNullOrWhiteSpace(companyID))
                return new SmartResponse { Status = HttpStatusCode.BadRequest, Data = "Please input the XD company ID!" };

            try
            {
                var ini = IniFileController.GetInstance();
                var builder = new MySqlConnectionStringBuilder
                {
                    Server = ini.Read("Server"),
                    Database = companyID,
                    UserID = ini.Read("Username"),
                    Password = ini.Read("Password")
                };
                var database = new DbUniversal(builder.ConnectionString);
                database.ExecuteScalarCommand("SELECT 1");

                Db.CurrentDatabase = database;
                SystemSettings.BaseCurrency = new Currency { CurrencyID = GlobalVars.GlobalActualCurrency?.KeyId };
                return new SmartResponse { Status = HttpStatusCode.OK, Data = "Company " + companyID + " opened." };
            }
            catch (Exception ex)
            {
                _smartApp.Logger.Error(ex);
                return new SmartResponse { Status = HttpStatusCode.InternalServerError, Data = "Something went wrong: " + ex.Message };
            }
        }

        /// <summary>
        /// Runs the licence check again while the app is initialized; a failed check makes the
        /// licence invalid.
        /// </summary>
        public bool LicenseCheck()
        {
            try
            {
                if (_smartApp.IsValidConfig && _smartApp.IsValidLicense)
                    new LicensingController(_smartApp, false).Init(true, true);
            }
            catch (Exception e)
            {
                _smartApp.Logger.Error(e, "Engine.LicenseCheck: " + e.Message);
            }
            return _smartApp.IsValidLicense;
        }
    }
}
