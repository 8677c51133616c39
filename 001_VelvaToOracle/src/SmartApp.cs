/*
 * Sets up an Oracle-backed application host. Init builds the Engine, logging and the Oracle DTO,
 * then takes either the extensibility path or the API path, which loads configuration first. Both
 * paths meet in the private InitExtensibility, which connects the engine, finds the app's licence
 * settings, creates tables, moves logging to the database, starts licensing and settings, and
 * discovers startup modules by reflection. Init builds controllers, optionally self-hosts the Web
 * API and starts the restart and heartbeat timers only when both the config and licence flags are
 * true. In API mode it starts the licence-check timer regardless. Expected failures raise
 * ShutdownApplication; unexpected exceptions in InitExtensibility are only logged.
 */
using NLog;
using VelvaTo.Core;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.Oracle.Controllers;
using VelvaTo.Oracle.Interfaces;
using VelvaTo.Oracle.Utilities;
using Syncfusion.Licensing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Web.Http;
using static VelvaTo.Core.Enums.Enums;
using LicenseUtility = VelvaTo.SQLServer.Utilities.LicenseUtility;

namespace VelvaTo.Oracle
{
    public class SmartApp : Interfaces.ISmartApp, VelvaTo.Core.Interfaces.ISmartApp
    {
        #region Fields
        /// <summary>
        /// Backing field for DatabaseType, so the app reports Oracle unless a caller overrides it.
        /// </summary>
        private DatabaseTypeUniversal databaseType = DatabaseTypeUniversal.Oracle;
        private object _parameters;
        public string _appName { get; set; }
        public string _pathToDatabase { get; set; }
        public string _serviceName { get; set; }
        public List<string> _serviceDependencies { get; set; }
        public string _licenseKey { get; set; }
        public string _appVersion { get; set; }
        public SageProduct _sageProduct { get; set; }
        public string _sageCompanyID { get; set; }
        public string _pathToLicense { get; set; }
        public string _machineID { get; set; }
        public string _fiscalNumber { get; set; }
        public bool SelfHostAPI { get; set; } = false;
        /// <summary>
        /// A value of 0 means the port is unset, and InitExtensibility then takes it from the app's
        /// licence settings.
        /// </summary>
        public int _apiPort { get; set; } = 0;
        /// <summary>
        /// Because this defaults to "http", the licence protocol is used only when a caller sets
        /// this to null or empty before Init.
        /// </summary>
        public string _apiProtocol { get; set; } = "http";
        public Logger Logger { get; set; } = LogManager.GetCurrentClassLogger();
        public Engine Engine { get; set; } = null;
        public License License { get; set; } = null;
        public VelvaTo.Core.Interfaces.ISettingsController Settings { get; set; } = null;
        public ISageControllers SageControllers { get; set; } = null;
        /// <summary>
        /// Explicit Core-interface view of the same property. Its setter casts to the Oracle
        /// ISageControllers, so assigning any other implementation throws InvalidCastException.
        /// </summary>
        VelvaTo.Core.Interfaces.ISageControllers VelvaTo.Core.Interfaces.ISmartApp.SageControllers { get => SageControllers; set => SageControllers = (ISageControllers)value; }
        // The SQL Server part's Web API filters and licence catalogue take the app through its
        // interface; an Oracle app has no SQL Server engine or controllers.
        VelvaTo.SQLServer.Controllers.Engine VelvaTo.SQLServer.Interfaces.ISmartApp.Engine { get => null; set { } }
        /// <summary>
        /// This getter always yields null, and its setter discards the value, so callers using the
        /// SQL Server interface see no controllers.
        /// </summary>
        VelvaTo.SQLServer.Interfaces.ISageControllers VelvaTo.SQLServer.Interfaces.ISmartApp.SageControllers { get => null; set { } }
        VelvaTo.SQLServer.Interfaces.ILicensing<License> VelvaTo.SQLServer.Interfaces.ISmartApp.Licensing { get => Licensing; set => Licensing = (ILicensing<License>)value; }
        public string PDFDestinationFolder { get; set; }
        public FrameworkControllers FrameworkControllers { get; set; }
        public WebAPIController WebAPI { get; set; }
        /// <summary>
        /// Resolves to the folder holding this assembly's own file, taken from its first (manifest)
        /// module, not the host executable's folder.
        /// </summary>
        public string appPath { get; set; } = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        public bool displayErrors { get; set; } = true;
        public List<string> xAPIKeys { get; set; } = new List<string>();
        public ConfigController Config { get; set; }
        public ILicensing<License> Licensing { get; set; } = null;
        public LicenseSettings LicenseSettings { get; set; } = null;
        public LogController LogController { get; set; }
        public bool SageApiNeedsRestart { get; set; } = false;
        public bool SageApiIsRestarting { get; set; } = false;
        public bool LicenseIsBeingChecked { get; set; } = false;
        public bool IsValidConfig { get; set; } = true;
        /// <summary>
        /// Starts false, so IsInitialized stays false until something during InitAPI or
        /// InitExtensibility sets this to true.
        /// </summary>
        public bool IsValidLicense { get; set; } = false;
        public bool IsInitialized
        {
            get
            {
                // Both flags must hold. With the defaults (config true, licence false), Init skips
                // controller creation, the Web API and the optional timers.
                return (IsValidConfig && IsValidLicense);
            }
        }
        public bool CheckLicense { get; set; } = true;
        #endregion

        #region Events
        public event EventHandler ShutdownApplication;

        public event EventHandler DataReady;
        #endregion

        #region Properties
        public DatabaseTypeUniversal DatabaseType { get { return databaseType; } set { databaseType = value; } }
        public VelvaTo.Core.Interfaces.IDTO DTO { get; set; }
        public VelvaTo.Core.Interfaces.IHttpUtility HttpUtility { get; set; }
        public object Parameters { get => _parameters; set => _parameters = value; }
        public bool Debug { get; set; } = false;
        public List<string> DirectoriesAssemblyResolve { get; set; } = new List<string>();
        #endregion

        #region Constructor Methods
        public SmartApp()
        {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Runs the whole start-up in a fixed order: the Engine first, then logging, then the DTO,
        /// because the later steps use all three. The extensibility flag selects the path. In
        /// extensibility mode no ConfigController is created, and no licence-check timer is
        /// started.
        /// </summary>
        public void Init(
            string appSecret, string appName, string appVersion, bool extensibility,
            bool enableAppCenter = true,
            bool enableRestartSageAPITimer = false,
            bool canShowMessages = true,
            bool openSettingsForm = false,
            bool openSmartLabelForm = false,
            Action applicationIsRunningMethod = null,
            bool exitOnError = false,
            StartupModule moduleParameters = null
            )
        {
            this._appName = appName;
            this._appVersion = appVersion;

            this.Engine = new Engine(this);
            // Attaching an empty handler means the event always has at least one subscriber when
            // it is raised later in start-up.
            this.ShutdownApplication += (sender, e) => { };

            this.LogController = new LogController(this);
            // File logging is set up before any initialization step, so errors in those steps are
            // recorded even before the database logging target exists.
            LogController.SetupNLog();
            LogController.DoConfigNLogWriteToFile();

            DTO = new OracleUtility(this);

            if (extensibility) InitExtensibility(moduleParameters);
            else InitAPI(canShowMessages, exitOnError, moduleParameters);

            if (IsInitialized)
            {
                FrameworkControllers = new FrameworkControllers(this);
                SageControllers = new SageControllers(this);

                // Nothing in this class sets SelfHostAPI, so a caller must set it before Init for
                // the Web API to be hosted.
                if (SelfHostAPI)
                {
                    // The shared static is assigned before the Web API controller is constructed,
                    // so anything reaching the app through Shared already sees this instance.
                    Shared.SmartApp = this;
                    this.WebAPI = new WebAPIController(this);
                }

                if (enableRestartSageAPITimer)
                {
                    Engine.RestartSageAPITimer.Enabled = true;
                    Engine.RestartSageAPITimer.Elapsed += (object sender, ElapsedEventArgs e) =>
                    {
                        // Stopping and disabling the timer inside its own handler keeps a slow
                        // restart from overlapping the next tick. The timer is re-enabled only
                        // after RestartSageAPI returns.
                        Engine.RestartSageAPITimer.Stop();
                        Engine.RestartSageAPITimer.Enabled = false;

                        Engine.RestartSageAPI();

                        Engine.RestartSageAPITimer.Enabled = true;
                        Engine.RestartSageAPITimer.Start();
                    };
                    Engine.RestartSageAPITimer.Start();
                }

                if (applicationIsRunningMethod != null)
                {
                    Engine.ApplicationIsRunning.Enabled = true;
                    Engine.ApplicationIsRunning.Elapsed += (object sender, ElapsedEventArgs e) =>
                    {
                        Engine.ApplicationIsRunning.Stop();
                        Engine.ApplicationIsRunning.Enabled = false;

                        // The caller's callback is wrapped, so an exception is logged and the
                        // heartbeat timer is still restarted instead of staying stopped.
                        try
                        {
                            applicationIsRunningMethod();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }

                        Engine.ApplicationIsRunning.Enabled = true;
                        Engine.ApplicationIsRunning.Start();
                    };
                    Engine.ApplicationIsRunning.Start();
                }
            }

            if (!extensibility)
            {
                Engine.LicenseCheckTimer.Enabled = true;
                Engine.LicenseCheckTimer.Elapsed += (object sender, ElapsedEventArgs e) =>
                {
                    // Same stop, work and restart pattern as the other timers, so licence checks
                    // never run concurrently with each other.
                    Engine.LicenseCheckTimer.Stop();
                    Engine.LicenseCheckTimer.Enabled = false;

                    var result = Engine.LicenseCheck();

                    Engine.LicenseCheckTimer.Enabled = true;
                    Engine.LicenseCheckTimer.Start();
                };
                Engine.LicenseCheckTimer.Start();
            }

            // Interface hard-coded implementations
            UnityController.SmartApp = this;
            // RegisterTypes runs after UnityController.SmartApp is assigned, so registrations can
            // refer to this instance.
            UnityController.RegisterTypes();

            // Raised even when IsInitialized is false or ShutdownApplication has already fired,
            // because nothing above returns early.
            EventManagerController.OnSmartAppReady();
        }

        /// <summary>
        /// Unpacks the parameter object into the positional overload. A null object throws before
        /// any state is touched.
        /// </summary>
        public void Init(SmartAppInitParameters smartAppInitParameters)
        {
            if (smartAppInitParameters == null)
            {
                throw new ArgumentNullException("Init SmartApp parameters were not given.");
            }
            Init(smartAppInitParameters.AppSecret, smartAppInitParameters.AppName, smartAppInitParameters.AppVersion, smartAppInitParameters.Extensibility,
                smartAppInitParameters.EnableAppCenter,
                smartAppInitParameters.EnableRestartSageAPITimer,
                smartAppInitParameters.CanShowMessages,
                smartAppInitParameters.OpenSettingsForm,
                smartAppInitParameters.OpenSmartLabelForm,
                smartAppInitParameters.ApplicationIsRunningMethod,
                smartAppInitParameters.ExitOnError,
                smartAppInitParameters.ModuleParameters);
        }

        protected virtual void OnDataReady(EventArgs e)
        {
            DataReady?.Invoke(this, e);
        }
        #endregion

        #region Initialization Methods

        /// <summary>
        /// Public entry for extensibility mode. It always passes canShowMessages as true to the
        /// private overload.
        /// </summary>
        public void InitExtensibility(StartupModule moduleParameters = null)
        {
            if (HasValidDatabaseProvider())
            {
                InitExtensibility(true, moduleParameters);
            }
        }

        private bool HasValidDatabaseProvider()
        {
            return true;
        }

        /// <summary>
        /// ConfigController.Init runs before the shared initialization, so configuration is loaded
        /// before the engine connects.
        /// </summary>
        public void InitAPI(bool canShowMessages = true, bool exitOnError = false, StartupModule moduleParameters = null)
        {
            this.Config = new ConfigController(this);

            this.Config.Init(canShowMessages);

            if (HasValidDatabaseProvider())
                InitExtensibility(canShowMessages, moduleParameters);
        }

        /// <summary>
        /// Each guard that fails (engine connection, missing licence settings, table creation)
        /// logs, raises ShutdownApplication and returns without finishing. Exceptions are caught,
        /// logged and not rethrown, so Init continues afterwards either way.
        /// </summary>
        void InitExtensibility(bool canShowMessages = true, StartupModule moduleParameters = null)
        {
            try
            {
                // A connection that is already open is reused, so Engine.Initialize runs only once
                // even if this method is reached again.
                if (!this.Engine.IsConnected)
                {
                    var initResponse = Engine.Initialize(Parameters);

                    if (initResponse.Status != HttpStatusCode.OK)
                    {
                        Logger.Error(string.Format("Error at : InitExtensibility() {0}", initResponse.Data));
                        ShutdownApplication?.Invoke(this, EventArgs.Empty);
                        return;
                    }
                }

                // Matches the app name exactly with ==, so case differences miss. If two settings
                // share the name, the first one wins.
                LicenseSettings = LicenseUtility.LicenseSettings.FirstOrDefault(license => license.AppName == this._appName);

                if (LicenseSettings == null)
                {
                    Logger.Error(VelvaTo.Core.Localization.Global.ErrorAppLicenseNotFound.Replace("{AppName}", this._appName));
                    ShutdownApplication?.Invoke(this, EventArgs.Empty);
                    return;
                }

                if (this._apiPort == 0)
                {
                    // For example, with _apiPort left at 0 and a licence WebAPIPort of 8080, the
                    // API listens on 8080. A nonzero value set by the caller is kept.
                    this._apiPort = LicenseSettings.WebAPIPort;
                }

                if (string.IsNullOrEmpty(this._apiProtocol))
                {
                    this._apiProtocol = LicenseSettings.WebAPIProtocol;
                }

                // Create UXSD tables
                var tableCreated = new OracleUtility(this).CreateUXSDTables();

                // The database logging target is configured only after the tables exist, so a
                // failed creation stops start-up before logging is switched to the database.
                if (!tableCreated)
                {
                    Logger.Info("Initialization was not finished." + this.GetType().Name + "." + MethodBase.GetCurrentMethod().Name);
                    ShutdownApplication?.Invoke(this, EventArgs.Empty);
                    return;
                }

                this.LogController.DoConfigNLogWriteToDatabase();
                this.LogController.RegisterExceptionHandlers();
                bool logsDeleted = this.LogController.DeleteOldLogsIfDue();

                // start licensing
                this.Licensing = new LicensingController(this, canShowMessages);
                // Licensing starts only after database logging and the exception handlers are in
                // place, so its failures reach the database log.
                this.Licensing.Init(true, false);

                this.Settings = new SettingsController(this);

                // Syncfusion license registration
                SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

                var culture = new CultureInfo("en-US", false);

                // Sets both cultures to en-US with user overrides off, but only on the thread
                // running Init. Timer callbacks run on other threads and keep their own culture.
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;

                if (moduleParameters != null)
                {
                    // Modules always receive Oracle as the database type, whatever the caller put
                    // in the parameters.
                    moduleParameters.DatabaseType = DatabaseTypeUniversal.Oracle;
                }

                InitializeModules(moduleParameters);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error at the end of InitExtensibility.");
            }
            finally
            {
                Logger.Info("Finished initializing InitExtensibility.");
            }
        }

        public void RestartAPI()
        {
            Engine.ExecuteWhileInvoke(() =>
            {
                return null;
            });
        }

        #endregion

        #region Configuration Methods

        /// <summary>
        /// Scans only the assemblies the entry assembly directly references, not the entry assembly
        /// itself or indirect references. Every concrete IStartupModule found is created and
        /// initialized in place.
        /// </summary>
        public void InitializeModules(StartupModule moduleParameters = null)
        {
            var appAssembly = Assembly.GetEntryAssembly();

            // GetEntryAssembly returns null when the process was started from unmanaged code, and
            // no modules are loaded in that case.
            if (appAssembly == null)
            {
                Logger.Warn("Not possible to get the EntryAssembly for the initialization of Modules.");
                return;
            }

            // Loop through all referenced assemblies
            foreach (var assemblyName in appAssembly.GetReferencedAssemblies())
            {
                // The try covers a whole assembly. One failing module (no usable constructor, or
                // an exception in Initialize) skips the rest of that assembly, but the remaining
                // assemblies are still processed.
                try
                {
                    // Load the assembly
                    var loadedAssembly = Assembly.Load(assemblyName);

                    // Find all types that implement the IStartupModule interface
                    var moduleTypes = loadedAssembly.GetTypes()
                        .Where(type => typeof(IStartupModule).IsAssignableFrom(type) && !type.IsInterface && !type.IsAbstract);

                    // Create an instance for each module type and call the Initialize method
                    foreach (var type in moduleTypes)
                    {
                        object instance;

                        // Check if the constructor of the module type accepts an ISmartApp instance
                        var constructor = type.GetConstructor(new Type[] { typeof(VelvaTo.Core.Interfaces.ISmartApp) });

                        if (constructor != null)
                        {
                            instance = constructor.Invoke(new object[] { this });
                        }
                        else
                        {
                            // Throws MissingMethodException if the type has no public
                            // parameterless constructor. The general catch below logs this.
                            instance = Activator.CreateInstance(type);
                        }

                        // Call Initialize method
                        ((IStartupModule)instance).Initialize(moduleParameters);
                    }
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // Prepare a StringBuilder to collect exception details
                    var sb = new System.Text.StringBuilder();
                    sb.AppendLine("------------------------------------------------");
                    sb.AppendLine("Problem at: " + assemblyName.Name);
                    sb.AppendLine("------------------------------------------------");

                    // Collect all loader exception details in the StringBuilder
                    foreach (var exSub in ex.LoaderExceptions)
                    {
                        sb.AppendLine("Message: " + exSub.Message);

                        if (exSub is FileNotFoundException exFileNotFound)
                        {
                            sb.AppendLine("FileNotFoundException: For some reason this DLL could not be found and therefore not initialized.");
                            sb.AppendLine("File name: " + exFileNotFound.FileName);
                            sb.AppendLine("FusionLog: " + exFileNotFound.FusionLog);
                        }

                        if (exSub.InnerException != null)
                        {
                            sb.AppendLine("InnerException: " + exSub.InnerException.Message);
                        }

                        sb.AppendLine("------------------------------------------------");
                    }

                    // Log the collected exception details as an error
                    Logger.Error(sb.ToString(), "Problem at: " + assemblyName.Name);
                }
                catch (Exception ex)
                {
                    // Log any other unexpected exceptions
                    Logger.Error(ex, "Problem at: " + assemblyName.Name);
                }
            }
        }

        #endregion

        #region Enums

        /// <summary>
        /// Numeric values are fixed explicitly, so stored or exchanged numbers keep their meaning
        /// if members are reordered.
        /// </summary>
        public enum DatabaseProviders : int
        {
            SQLNCLI = 0,
            SQLOLEDB = 1,
        }

        public enum SageProduct : int
        {
            /// <summary>
            /// Explicit value 4, so any stored number stays tied to this member.
            /// </summary>
            SQLServerGC = 4,
        }

        #endregion
    }
}
