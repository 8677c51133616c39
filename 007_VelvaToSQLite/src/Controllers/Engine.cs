/*
 * Checks that a SQLite database path from ConfigParameters points to a usable database, then
 * stores a SHA-256 hashed machine fingerprint on the shared ISmartApp. The fingerprint comes from
 * WMI (product UUID, BIOS serial) plus the first active non-loopback MAC, read on a background
 * thread with an 8 second limit, with a registry value or the machine name as fallback. The class
 * also holds timers and settings for a host to wire up, a thread-safe event, a license check
 * guarded by a flag on ISmartApp, and helpers that run work off the calling thread. Members that
 * use _smartApp need the ISmartApp constructor.
 */
using System;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.Win32;
using NLog;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLite.Interfaces;
using VelvaTo.SQLite.Models;
using Timer = System.Timers.Timer;

namespace VelvaTo.SQLite.Controllers
{
    public class Engine
    {

        /// <summary>
        /// Set only by the ISmartApp constructor; after the parameterless constructor it stays
        /// null, and any member that reaches it dereferences null.
        /// </summary>
        private readonly ISmartApp _smartApp;

        public Engine()
        {
        }

        public Engine(ISmartApp smartApp) : this()
        {
            _smartApp = smartApp;
        }

        /// <summary>
        /// Copies the delegate to a local first, so a concurrent unsubscribe cannot null it between
        /// the check and the call. Subscribers get only e; data goes to the error log and is not
        /// passed to them.
        /// </summary>
        protected virtual void OnEventMessageFired(EventArgs e, string data)
        {
            var handler = eventMessageFired;
            handler?.Invoke(this, e);
            _smartApp.Logger.Error(data);
        }

        //=====================================
        //DELEGATES, EVENTS AND SUCH
        private event EventHandler eventMessageFired;
    
        /// <summary>
        /// Lock-free add/remove: CompareExchange is retried until no other thread swapped the
        /// delegate in between, so concurrent subscriptions and removals are not lost.
        /// </summary>
        public event EventHandler eventFired
        {
            add
            {
                EventHandler oldEventHandler;
                var currentEventHandler = eventMessageFired;
                do
                {
                    oldEventHandler = currentEventHandler;
                    EventHandler newEventHandler = (EventHandler) Delegate.Combine(oldEventHandler, value);
                    currentEventHandler =
                        System.Threading.Interlocked.CompareExchange(ref eventMessageFired, newEventHandler, oldEventHandler);
                } while (currentEventHandler != oldEventHandler);
            }
            remove
            {
                EventHandler oldEventHandler;
                var currentEventHandler = eventMessageFired;
                do
                {
                    oldEventHandler = currentEventHandler;
                    EventHandler newEventHandler = (EventHandler) Delegate.Remove(oldEventHandler, value);
                    currentEventHandler =
                        System.Threading.Interlocked.CompareExchange(ref eventMessageFired, newEventHandler, oldEventHandler);
                } while (currentEventHandler != oldEventHandler);
            }
        }

        /// <summary>
        /// Intervals are in milliseconds: 900000 * 16 = 14,400,000 ms (4 hours), then 30 seconds
        /// and 15 minutes. The timers are created but not started, and no Elapsed handlers are
        /// attached here, so the host must do both.
        /// </summary>
        private Timer _restartSageAPITimer = new Timer(900000 * 16);
        private Timer _applicationIsRunning = new Timer(1000 * 30);
        private Timer _licenseCheckTimer = new Timer(1000 * 60 * 15);
        private SystemSettings _systemSettings = new SystemSettings();

        /// <summary>
        /// The setter only swaps the instance, so a timer that was already started keeps running
        /// unless the caller stops it.
        /// </summary>
        public Timer RestartSageAPITimer
        {
            get => _restartSageAPITimer;
            set => _restartSageAPITimer = value;
        }

        public Timer ApplicationIsRunning
        {
            get => _applicationIsRunning;
            set => _applicationIsRunning = value;
        }

        public Timer LicenseCheckTimer
        {
            get => _licenseCheckTimer;
            set => _licenseCheckTimer = value;
        }

        public SystemSettings SystemSettings
        {
            get => _systemSettings;
            set => _systemSettings = value;
        }


        /// <summary>
        ///     Gets the install id unique by machine.
        /// </summary>
        /// <returns></returns>
        private static string GetInstallIdUniqueByMachine(string programPath, string iniFile, string fiscalNumberIni)
        {
            //Initialize needed data
            var fiscalNumberFilename = programPath + Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath)) +
                                       ".ini";

            //Check if FiscalNumber ini is already created and copy it from main ini if not
            if (!File.Exists(fiscalNumberFilename)) File.Copy(programPath + iniFile, fiscalNumberFilename);

            //Check if fiscal number exists and if not, generate one/write it to file
            var fiscalNumberCurrent = new IniFileController(fiscalNumberFilename).ReadManually("FiscalNumber");
            // The ini name is programPath plus the config file name with two extensions stripped,
            // e.g. "App.exe.config" becomes "App.ini". programPath is concatenated directly, so it
            // must end with a separator. The write happens only when the stored value differs, and
            // the method returns just the file name, e.g. "App.ini".
            if (fiscalNumberIni != fiscalNumberCurrent)
            {
                new IniFileController(fiscalNumberFilename)
                    .WriteManually("FiscalNumber", fiscalNumberIni);
            }

            //Return file name
            return Path.GetFileName(fiscalNumberFilename);
        }

        /// <summary>
        /// The cast runs before the try, so an argument of another type throws to the caller
        /// instead of becoming a 500 response. Null gets past the cast and fails inside the try,
        /// which returns 500. The checks run in order: empty path gives 400, missing file gives
        /// 404, and any later exception gives 500. The fiscal number is set only after the
        /// connection test passes.
        /// </summary>
        public SmartResponse Initialize(object parameters)
        {
            SmartResponse result = null;
            var configParameters = (ConfigParameters) parameters;

            try
            {
                //Check if sqlite file exists
                if (string.IsNullOrWhiteSpace(configParameters.PathToDatabase))
                {
                    return new SmartResponse()
                    {
                        Status = HttpStatusCode.BadRequest,
                        Data = "Parameter PathToDatabase cannot be empty."
                    };
                }

                if (!File.Exists(configParameters.PathToDatabase))
                {
                    return new SmartResponse()
                    {
                        Status = HttpStatusCode.NotFound,
                        Data = "SQLite database not found on location: " + configParameters.PathToDatabase
                    };
                }


                //Check if file is encrypted
                using (var fs = new FileStream(configParameters.PathToDatabase, FileMode.Open, FileAccess.Read, FileShare.Read)) //"SQLite format 3"
                {
                    // Reads up to 16 bytes, the length of the SQLite header named above (15
                    // characters plus a zero byte). FileShare.Read makes the open fail if another
                    // process has the file open for writing.
                    var test = new byte[16];
                    fs.Read(test, 0, 16);
                    var dbHeader = Encoding.ASCII.GetString(test);
                }


                //Check if we can connect to the database
                using (var con = new SQLiteConnection("Data Source=" + configParameters.PathToDatabase + ";Version=3;FailIfMissing=True;Read Only=True;"))
                {
                    // FailIfMissing makes Open throw instead of creating an empty file, and Read
                    // Only keeps the check from changing the database.
                    con.Open();

                    // Executing a statement forces the connection to use the file, so a file that
                    // is not a usable database raises an exception here.
                    using (var command = new SQLiteCommand("SELECT 1;", con))
                    {
                        var test = command.ExecuteScalar();
                    }
                }

                // Can block for up to about 8 seconds while WMI is queried.
                _smartApp._fiscalNumber = GetFiscalNumber();

                result = new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = "Initialization successful. Database is valid."
                };
            }
            catch (Exception ex)
            {
                _smartApp.Logger.Error(ex);
                result = new SmartResponse()
                {
                    Status = HttpStatusCode.InternalServerError,
                    Data = "Initialization failed: " + ex.Message
                };
            }

            return result;
        }

        private static string GetFiscalNumber()
        {
            //Get Hardware ID from WMI
            string hwid = null;
            // The event is disposed when this block ends. A thread that finishes after the timeout
            // then gets ObjectDisposedException from Set, which is swallowed below.
            using (var finished = new ManualResetEvent(false))
            {
                //Actual method to get data
                var t = new Thread(() =>
                {
                    try
                    {
                        hwid = GetHWID();
                    }
                    catch
                    {
                        hwid = null;
                    }
                    finally
                    {
                        try
                        {
                            finished.Set();
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                    }
                })
                {
                    // A background thread, so a WMI call that never returns does not keep the
                    // process alive.
                    IsBackground = true
                };

                // The thread is MTA whatever the caller's apartment is, e.g. when called from an
                // STA UI thread.
                t.SetApartmentState(ApartmentState.MTA);
                t.Start();
                // On timeout or exception hwid is null, which sends control to the registry
                // fallback below.
                if (!finished.WaitOne(TimeSpan.FromSeconds(8)))
                    hwid = null;
            }

            var machineId = hwid;

            //Fallback (poison "code")
            if (string.IsNullOrEmpty(machineId))
            {
                machineId = MachineGuid();
            }

            //Generate SHA256 from hwid and return it.
            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(machineId));
                // A SHA-256 hash is 32 bytes. BitConverter gives "1A-2B-…", and removing the
                // dashes leaves 64 uppercase hex characters.
                return BitConverter.ToString(hash).Replace("-", "");
            }
        }

        /// <summary>
        /// Builds "uuid|serial|mac". If every source yields nothing, the result is "||", which is
        /// not empty, so GetFiscalNumber uses its fallback only on exception or timeout.
        /// </summary>
        private static string GetHWID()
        {
            // Takes the first interface that is up and not loopback, in the order the OS reports
            // them. PhysicalAddress.ToString gives hex digits without separators.
            var mac = NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();


            var uuid = "";
            var serialnum = "";
            using (var cs = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
            {
                {
                    // Limits how long the WMI query may take.
                    cs.Options.Timeout = TimeSpan.FromSeconds(4);
                    foreach (var mo in cs.Get())
                    {
                        // Only the first row is used.
                        uuid = mo["UUID"]?.ToString();
                        break;
                    }
                }
            }

            using (var ms = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS"))
            {
                {
                    ms.Options.Timeout = TimeSpan.FromSeconds(4);
                    foreach (var obj in ms.Get())
                    {
                        // Keeps scanning BIOS rows until a non-empty trimmed serial is found.
                        // Otherwise the last row's value is kept, which may be empty or null and
                        // then adds nothing to the string.
                        serialnum = obj["SerialNumber"]?.ToString()?.Trim();
                        if (!string.IsNullOrEmpty(serialnum))
                            break;
                    }
                }
            }


            return uuid + "|" + serialnum + "|" + mac;
        }

        /// <summary>
        /// Opens the 64-bit registry view whatever the process bitness. Any exception, a missing
        /// key or a blank value falls through to "MCHN_" plus the machine name.
        /// </summary>
        private static string MachineGuid()
        {
            try
            {
                using (var rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                    RegistryView.Registry64))
                {
                    using (var ck = rk.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\P\"))
                    {
                        var val = ck?.GetValue("CDKeyDigital")?.ToString();
                        if (!string.IsNullOrWhiteSpace(val))
                        {
                            return "MCHN_" + val;
                        }
                    }
                }
            }
            catch
            {
                // Ignored
            }

            return ("MCHN_") + Environment.MachineName;
        }

        /// <summary>
        /// Only sets a flag; the restart is left to whoever reads SageApiNeedsRestart.
        /// </summary>
        public void RestartSageAPI()
        {
            _smartApp.SageApiNeedsRestart = true;
        }

        /// <summary>
        /// A call made while a check is running returns at once instead of waiting. It returns
        /// false on every path, because needsRestart is never changed.
        /// </summary>
        public bool LicenseCheck()
        {
            const bool reInitializeAll = true; //Do we need to re-init all modules or just license check
            const bool alsoCheckForLastLicenseAttempt = true; //Do we need to take into account when last try was done to checkup on the license?

            var needsRestart = false;
            try
            {
                //If process is already in progress, we need to wait it finishes first!
                if (!_smartApp.LicenseIsBeingChecked)
                {
                    try
                    {
                        // Cleared in the finally, so an exception in Init cannot leave the flag
                        // set and block later checks.
                        _smartApp.LicenseIsBeingChecked = true;


                        if (_smartApp.IsInitialized)
                        {
                            // Runs only after initialization; before that the call just sets and
                            // clears the flag.
                            var licensing = new LicensingController(_smartApp, false);
                            licensing.Init(reInitializeAll, alsoCheckForLastLicenseAttempt);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the message, the inner message when present and the stack trace on
                        // separate lines.
                        string exInnerException = ex.InnerException == null ? string.Empty : ex.InnerException.Message;
                        _smartApp.Logger.Error($"ProcessError: {ex.Message} {Environment.NewLine} {exInnerException} {Environment.NewLine} {ex.StackTrace}");
                    }
                    finally
                    {
                        _smartApp.LicenseIsBeingChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner try, such as reading LicenseIsBeingChecked
                // itself.
                string exInnerException = ex.InnerException == null ? string.Empty : ex.InnerException.Message;
                _smartApp.Logger.Error($"ProcessError: {ex.Message} {Environment.NewLine} {exInnerException} {Environment.NewLine} {ex.StackTrace}");
            }


            return needsRestart;
        }

        /// <summary>
        /// Runs synchronously on the caller's thread and returns the delegate's result unchanged.
        /// </summary>
        public static SmartResponse ExecuteWhileInvoke(Func<SmartResponse> methodToExecute)
        {
            return methodToExecute.Invoke();
        }

        /// <summary>
        /// Fire-and-forget: methodRun runs on the thread pool and the caller does not wait. The
        /// empty continuation is scheduled on the caller's synchronization context, and
        /// FromCurrentSynchronizationContext throws InvalidOperationException when there is none.
        /// </summary>
        public static void RunTaskAndCloseForm(Action<object[]> methodRun, params object[] parameters)
        {
            Task.Run(() => ExecuteWhileInvoke(() =>
            {
                methodRun(parameters);
                return null;
            })).ContinueWith(t => { }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
