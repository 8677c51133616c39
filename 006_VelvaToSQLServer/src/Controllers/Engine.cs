/*
 * Runs the SQL Server side of the app around a shared ISmartApp object. It validates connection
 * parameters and test-opens a connection, stores a hardware-derived hash on the app, and drives
 * license checks and the Sage API restart flag. Three timers are created with fixed intervals and
 * exposed as properties, but nothing in this class starts them or attaches handlers. Error paths
 * log through the app's Logger, so most members need the instance built with the ISmartApp
 * constructor; the parameterless constructor leaves that reference null.
 */
using VelvaTo.SQLServer.Interfaces;
using VelvaTo.SQLServer.Models;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Models;
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.Management;
using System.Security.Cryptography;
using System.Linq;
using Timer = System.Timers.Timer;
using SystemSettings = VelvaTo.Core.Models.SystemSettings;
using System.Threading.Tasks;
using VelvaTo.Core.Utilities;

// ReSharper disable once CheckNamespace
namespace VelvaTo.SQLServer.Controllers

{
    public class Engine
    {
        /// <summary>
        /// Shared app state, read and written by Initialize, LicenseCheck and RestartSageAPI.
        /// </summary>
        readonly ISmartApp _smartApp;
        /// <summary>
        /// Raised by OnEventMessageFired with the caller's EventArgs; subscribers receive no
        /// message text.
        /// </summary>
        public event EventHandler eventFired;
        private Timer _restartSageAPITimer = new Timer(14400000); // Timer for restarting Sage API on every 4 hours of application running time.
        /// <summary>
        /// Timer will run each 30 seconds to check if app is running.
        /// </summary>
        private Timer _applicationIsRunning = new Timer(30000);
        /// <summary>
        /// Timer will run each 15 minutes to license check.
        /// </summary>
        private Timer _licenseCheckTimer = new Timer(900000);
        private SystemSettings _systemSettings = new SystemSettings();

        public Engine()
        {

        }

        public Engine(ISmartApp smartApp) : this()
        {
            _smartApp = smartApp;
        }

        protected virtual void OnEventMessageFired(EventArgs e, string data)
        {
            // Copying the delegate to a local means that a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            var handler = eventFired;
            if (handler != null)
            {
                handler(this, e);
            }

            // The data is written to the error log even when nobody is subscribed.
            _smartApp.Logger.Error(data);
        }
        public Timer RestartSageAPITimer { get => _restartSageAPITimer; set => _restartSageAPITimer = value; }
        public Timer ApplicationIsRunning { get => _applicationIsRunning; set => _applicationIsRunning = value; }
        public Timer LicenseCheckTimer { get => _licenseCheckTimer; set => _licenseCheckTimer = value; }
        public SystemSettings SystemSettings { get => _systemSettings; set => _systemSettings = value; }

        private static string InitializeUserConfigFile(string folder, string defaultUserConfigFile, string settingsConnectionString)
        {
            // Builds the folder plus the executable name plus ".config". For a config path ending
            // in "App.exe.config", stripping the extension twice leaves "App", so the result is
            // folder + "App.config". The folder is concatenated directly, so it must end with a
            // path separator.
            string fileLocalSettingsUserConfigPath = folder + System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileNameWithoutExtension(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath)) + ".config";

            // Initialize the user-config file name we expect to use when the application is started
            if (!File.Exists(fileLocalSettingsUserConfigPath))
            {
                // The default file is copied only on first use; an existing user config is kept,
                // and only its connection entry is updated below.
                File.Copy(folder + defaultUserConfigFile, fileLocalSettingsUserConfigPath);
            }

            IniFileController iniFileController = new IniFileController(fileLocalSettingsUserConfigPath);

            string currentSQLConnectionString = iniFileController.ReadManually("SQLConnection");

            // Writing only on a change leaves the file untouched when the stored SQLConnection
            // value already matches.
            if (settingsConnectionString != currentSQLConnectionString)
            {
                iniFileController.WriteManually("SQLConnection", settingsConnectionString);
            }

            // Only the file name is returned, without the folder.
            return Path.GetFileName(fileLocalSettingsUserConfigPath);
        }

        //inisiate the connection.
        public SmartResponse Initialize(object parameters)
        {
            SmartResponse result;
            // A parameters object of any other type throws InvalidCastException here, which the
            // outer catch turns into a 500 response.
            ConfigParameters connection = (ConfigParameters)parameters;
            try
            {
                // Checks run in order: server, then database, then user name and password for SQL
                // authentication only. The first failure returns 400 without contacting the
                // server.
                if (string.IsNullOrWhiteSpace(connection.Server))
                {
                    return new SmartResponse { Status = HttpStatusCode.BadRequest, Data = "Please input your server name!" };
                }

                if (string.IsNullOrWhiteSpace(connection.Database))
                {
                    return new SmartResponse { Status = HttpStatusCode.BadRequest, Data = "Please input your Database name!" };
                }

                if (!connection.UseWindowsAuth)
                {
                    if (string.IsNullOrWhiteSpace(connection.Username))
                    {
                        return new SmartResponse { Status = HttpStatusCode.BadRequest, Data = "Please provide Username to login!" };
                    }
                    if (string.IsNullOrWhiteSpace(connection.Password))
                    {
                        return new SmartResponse { Status = HttpStatusCode.BadRequest, Data = "Please provide Password to login!" };
                    }
                }

                var connectionStringBuilder = new SqlConnectionStringBuilder
                {
                    DataSource = connection.Server,
                    InitialCatalog = connection.Database
                };

                // With Windows authentication, integrated security is set and any user name or
                // password supplied is ignored.
                if (connection.UseWindowsAuth)
                {
                    connectionStringBuilder.IntegratedSecurity = true;
                }
                else
                {
                    connectionStringBuilder.UserID = connection.Username;
                    connectionStringBuilder.Password = connection.Password;
                }

                using (SqlConnection connect = new SqlConnection(connectionStringBuilder.ConnectionString))
                {
                    try
                    {
                        // The connection is opened only to prove the settings work; the using
                        // block closes it straight away, and it is not kept.
                        connect.Open();
                        result = new SmartResponse { Status = HttpStatusCode.OK, Data = "Connection initialized successfully." };
                    }
                    catch (SqlException ex)
                    {
                        _smartApp.Logger.Error(ex);
                        // A login or network failure returns here, so the fiscal number below is
                        // set only after a successful open.
                        return new SmartResponse { Status = HttpStatusCode.InternalServerError, Data = "Something went wrong: " + ex.Message };
                    }

                }

                // The machine hash is stored on the shared app as its fiscal number.
                _smartApp._fiscalNumber = GetHash();

            }
            catch (Exception ex)
            {
                _smartApp.Logger.Error(ex);
                return new SmartResponse { Status = HttpStatusCode.InternalServerError, Data = "Something went wrong: " + ex.Message };
            }

            return result;
        }

        /// <summary>
        /// Returns hash string for machine key.
        /// </summary>
        /// <returns></returns>
        private static string GetHash()
        {
            string hashString = "";
            // MAC address of the first network adapter that is up and not a loopback, as uppercase
            // hex without separators; null when no such adapter exists.
            var mc = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();
            string cpuSerial = "";
            string hdd = "";

            using (var searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor"))
                foreach (ManagementObject cpu in searcher.Get())
                {
                    // Only the first processor's ID is used.
                    cpuSerial = cpu["ProcessorId"]?.ToString();
                    break;
                }

            using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_DiskDrive"))
                foreach (ManagementObject drive in searcher.Get())
                {
                    // Disks are scanned until one reports a non-blank serial, trimmed of padding.
                    hdd = drive["SerialNumber"]?.ToString()?.Trim();
                    if (!string.IsNullOrEmpty(hdd)) break;
                }

            // Null parts concatenate as empty, so with no adapter the input becomes "cpu-disk-"
            // and a hash is still produced.
            var rg = cpuSerial + "-" + hdd + "-" + mc;

            // SHA-256 of the UTF-8 string, hex-encoded with the dashes removed: always 64
            // uppercase hex characters for the 32-byte digest.
            using (SHA256 sha256Hash = SHA256.Create())
                hashString = BitConverter.ToString(sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rg))).Replace("-", "");

            return hashString;
        }
        public void RestartSageAPI()
        {
            // Only sets the flag on the shared app; nothing in this class performs the restart
            // itself.
            _smartApp.SageApiNeedsRestart = true;
        }

        /// <summary>
        /// Check license.
        /// </summary>
        public bool LicenseCheck()
        {
            var result = false;

            try
            {
                // The flag stops overlapping calls, such as a timer tick during a running check,
                // from starting a second check; a call that finds the flag set does nothing.
                if (!_smartApp.LicenseIsBeingChecked)
                {
                    try
                    {
                        _smartApp.LicenseIsBeingChecked = true;
                        if (_smartApp.IsInitialized)
                        {
                            // The licensing controller runs only once the app is initialized.
                            new LicensingController(_smartApp, false).Init(true, true);
                        }
                    }
                    catch (Exception e)
                    {
                        var innerMsg = e.InnerException != null ? e.InnerException.Message : string.Empty;
                        _smartApp.Logger.Error(
                            $@"Engine.LicenseCheck: {e.Message} [PROCESSED WITH: SQLSERVER.DLL. INNER EXCEPTION: {innerMsg}] {e.StackTrace}");
                    }
                    finally
                    {
                        // Cleared in finally so that a failed check cannot leave the flag set and
                        // block later checks.
                        _smartApp.LicenseIsBeingChecked = false;
                    }
                }

            }
            catch (Exception e)
            {
                var innerMsg = e.InnerException != null ? e.InnerException.Message : string.Empty;
                _smartApp.Logger.Error(
                    $@"Engine.LicenseCheck: {e.Message} [PROCESSED WITH: SQLSERVER.DLL.  INNER EXCEPTION: {innerMsg}] {e.StackTrace}");
            }

            // result is not reassigned above, so every path returns false; the check's outcome is
            // seen only through its effects and the log.
            return result;
        }

        /// <summary>
        /// Executes methods with return type.
        /// </summary>
        /// <param name="methodToExecute">Actions that can be used as parameters in our methods.</param>
        /// <returns></returns>
        public static SmartResponse ExecuteWhileInvoke(Func<SmartResponse> methodToExecute)
        {
            // Runs the delegate synchronously on the calling thread and passes its response
            // straight through.
            return methodToExecute.Invoke();
        }
        /// <summary>
        /// Executes methods with return type void and parameters.
        /// </summary>
        /// <param name="methodRun">Actions that can be used as parameters in our methods.</param>
        /// <param name="parameters">Parameters which will be use in actions parameter.</param>
        /// <returns></returns>
        public static void RunTaskAndCloseForm(Action<object[]> methodRun, params object[] parameters)
        {
            // methodRun runs on a thread-pool thread; the wrapping lambda returns null because the
            // void action produces no SmartResponse.
            var callFormTask = Task.Run(() => ExecuteWhileInvoke(methodToExecute: () =>
            {
                methodRun(parameters);
                return null;
            }));

            // TaskScheduler.FromCurrentSynchronizationContext throws InvalidOperationException on
            // a thread without a synchronization context, so this must be called from one such as
            // the UI thread. The continuation is empty, and the method returns without waiting,
            // leaving any exception from methodRun inside the task.
            var closeFormTask = callFormTask.ContinueWith(
                e => { }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
