/*
 * Holds the central application object for a SQL Server-backed app. It stores startup values,
 * builds the engine, logging, licensing, settings and controllers, and exposes them through
 * properties that other components read. Init is the entry point: it sets up file logging, then
 * takes either the extensibility path or the API path, and both reach InitSQLServerClient. That
 * method builds the connection string, looks up license settings by app name, creates support
 * tables, switches logging to the database and loads startup modules by reflection. Controllers
 * and timers are created only when IsInitialized reports valid config and license.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Timers;
using NLog;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Enums;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Localization;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLServer.Controllers;
using VelvaTo.SQLServer.Interfaces;
using VelvaTo.SQLServer.Utilities;
using Syncfusion.Licensing;
using static VelvaTo.Core.Enums.Enums;
using static VelvaTo.SQLServer.Controllers.LogController;
using static VelvaTo.SQLServer.Utilities.SQLUtility;

namespace VelvaTo.SQLServer
{
    /// <summary>
    /// Implements both the SQLServer and the Core ISmartApp interfaces, so the same instance can be
    /// handed to code written against either one.
    /// </summary>
    public class SmartApp : VelvaTo.SQLServer.Interfaces.ISmartApp, VelvaTo.Core.Interfaces.ISmartApp
    {
        /// <summary>
        /// Untyped on purpose of the property; InitSQLServerClient casts it to
        /// Models.ConfigParameters, so by then it must hold that type.
        /// </summary>
        object _parameters;
        string _appNameValue;
        string _pathToDatabaseValue;
        string _serviceNameValue;
        List<string> _serviceDependenciesValue;
        string _licenseKeyValue;
        string _appVersionValue;
        /// <summary>
        /// Left unset, this field holds 0, which is not a named member of SageProduct because its
        /// only member is SQLServerGC.
        /// </summary>
        SageProduct _sageProductValue;
        string _sageCompanyIDValue;
        string _pathToLicenseValue;
        string _machineIDValue;
        string _fiscalNumberValue;
        bool _selfHostAPI;
        int _apiPortValue;
        string _apiProtocolValue;
        string _connectionStringValue;
        /// <summary>
        /// Logger named after this class through NLog; the Logger property can replace it, and
        /// every later log call here goes through the replacement.
        /// </summary>
        NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        Engine _engine;
        License _license;
        ISettingsController _settings;
        VelvaTo.SQLServer.Interfaces.ISageControllers _sageControllers;
        string _pdfDestinationFolder;
        FrameworkControllers _frameworkControllers;        
        WebAPIController _webAPI;
        /// <summary>
        /// Evaluated once per instance at construction: the directory of the file behind the first
        /// module of the executing assembly.
        /// </summary>
        public string appPath { get; set; } = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        public bool displayErrors { get; set; } = true;
        public List<string> xAPIKeys { get; set; } = new List<string>();
        ConfigController _config;
        Interfaces.ILicensing<License> _licencing;
        LicenseSettings _licenseSettings;
        LogController _logController;
        /// <summary>
        /// These flags only store state for other components; nothing in this class reads the
        /// restart and license-check flags.
        /// </summary>
        bool _sageApiNeedsRestart = false;
        bool _sageApiIsRestarting = false;
        bool _licenseIsBeingChecked = false;
        /// <summary>
        /// Config starts valid and license starts invalid, so IsInitialized is false until
        /// something sets IsValidLicense to true.
        /// </summary>
        bool _isValidConfig = true;
        bool _isValidLicense = false;
        bool _checkLicense = true;
        DatabaseTypeUniversal _databaseType = DatabaseTypeUniversal.SQLServer;

        public DatabaseTypeUniversal DatabaseType
        {
            get => _databaseType;
            set => _databaseType = value;
        }

        // Initialization Events

        public event EventHandler ShutdownApplication;

        public event EventHandler DataReady;

        /// <summary>
        /// Copying the event to a local first means an unsubscribe on another thread between the
        /// null check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnDataReady(EventArgs e)
        {
            EventHandler handler = DataReady;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        // Main class

        public SmartApp()
        {

        }

        public object Parameters
        {
            get
            {
                return _parameters;
            }
            set
            {
                _parameters = value;
            }
        }

        public string _appName
        {
            get
            {
                return _appNameValue;
            }
            set
            {
                _appNameValue = value;
            }
        }

        public string _pathToDatabase
        {
            get
            {
                return _pathToDatabaseValue;
            }

            set
            {
                _pathToDatabaseValue = value;
            }
        }

        public string _serviceName
        {
            get
            {
                return _serviceNameValue;
            }
            set
            {
                _serviceNameValue = value;
            }
        }

        public List<string> _serviceDependencies
        {
            get
            {
                return _serviceDependenciesValue;
            }
            set
            {
                _serviceDependenciesValue = value;
            }
        }

        public string _licenseKey
        {
            get
            {
                return _licenseKeyValue;
            }
            set
            {
                _licenseKeyValue = value;
            }
        }

        public string _appVersion
        {
            get
            {
                return _appVersionValue;
            }
            set
            {
                _appVersionValue = value;
            }
        }

        public SageProduct _sageProduct
        {
            get
            {
                return _sageProductValue;
            }
            set
            {
                _sageProductValue = value;
            }
        }

        public string _sageCompanyID
        {
            get
            {
                return _sageCompanyIDValue;
            }
            set
            {
                _sageCompanyIDValue = value;
            }
        }

        public string _pathToLicense
        {
            get
            {
                return _pathToLicenseValue;
            }
            set
            {
                _pathToLicenseValue = value;
            }
        }

        public string _machineID
        {
            get
            {
                return _machineIDValue;
            }
            set
            {
                _machineIDValue = value;
            }
        }

        public string _fiscalNumber
        {
            get
            {
                return _fiscalNumberValue;
            }
            set
            {
                _fiscalNumberValue = value;
            }
        }

        public bool SelfHostAPI
        {
            get
            {
                return _selfHostAPI;
            }
            set
            {
                _selfHostAPI = value;
            }
        }

        public int _apiPort
        {
            get
            {
                return _apiPortValue;
            }
            set
            {
                _apiPortValue = value;
            }
        }

        public string _apiProtocol
        {
            get
            {
                return _apiProtocolValue;
            }
            set
            {
                _apiProtocolValue = value;
            }
        }

        /// <summary>
        /// Only this class can assign it, through the private setter, and it does so in
        /// InitSQLServerClient; before that call it is null.
        /// </summary>
        internal string _connectionString
        {
            get
            {
                return _connectionStringValue;
            }
            private set
            {
                _connectionStringValue = value;
            }
        }

        public Logger Logger
        {
            get
            {
                return _logger;
            }
            set
            {
                _logger = value;
            }
        }

        public Engine Engine
        {
            get
            {
                return _engine;
            }
            set
            {
                _engine = value;
            }
        }

        public License License
        {
            get
            {
                return _license;
            }
            set
            {
                _license = value;
            }
        }

        public ISettingsController Settings
        {
            get
            {
                return _settings;
            }
            set
            {
                _settings = value;
            }
        }

        public VelvaTo.SQLServer.Interfaces.ISageControllers SageControllers
        {
            get
            {
                return _sageControllers;
            }
            set
            {
                _sageControllers = value;
            }
        }

        /// <summary>
        /// Explicit Core interface member that forwards to the SQLServer-typed property; the setter
        /// casts, so assigning a Core ISageControllers that is not the SQLServer kind throws
        /// InvalidCastException.
        /// </summary>
        VelvaTo.Core.Interfaces.ISageControllers VelvaTo.Core.Interfaces.ISmartApp.SageControllers { get => SageControllers; set => SageControllers = (VelvaTo.SQLServer.Interfaces.ISageControllers)value; }

        public string PDFDestinationFolder
        {
            get
            {
                return _pdfDestinationFolder;
            }
            set
            {
                _pdfDestinationFolder = value;
            }
        }

        /// <summary>
        /// Framework controllers include controllers for tables like: Synchronization, 
        /// Mapping, LabelDesigner, Devices, etc.
        /// </summary>
        public FrameworkControllers FrameworkControllers
        {
            get
            {
                return _frameworkControllers;
            }
            set
            {
                _frameworkControllers = value;
            }
        }

        /// <summary>
        /// Framework SelfHosted API controller
        /// Controller for Web API Services
        /// </summary>
        public WebAPIController WebAPI
        {
            get
            {
                return _webAPI;
            }
            set
            {
                _webAPI = value;
            }
        }

        public ConfigController Config
        {
            get
            {
                return _config;
            }
            set
            {
                _config = value;
            }
        }

        public Interfaces.ILicensing<License> Licensing
        {
            get
            {
                return _licencing;
            }
            set
            {
                _licencing = value;
            }
        }

        public LicenseSettings LicenseSettings
        {
            get
            {
                return _licenseSettings;
            }
            set
            {
                _licenseSettings = value;
            }
        }


        public LogController LogController
        {
            get { return _logController; }
            set { _logController = value; }
        }

        public bool SageApiNeedsRestart
        {
            get { return _sageApiNeedsRestart; }
            set { _sageApiNeedsRestart = value; }
        }

        public bool SageApiIsRestarting
        {
            get { return _sageApiIsRestarting; }
            set { _sageApiIsRestarting = value; }
        }

        public bool LicenseIsBeingChecked
        {
            get { return _licenseIsBeingChecked; }
            set { _licenseIsBeingChecked = value; }
        }

        public bool IsValidConfig
        {
            get { return _isValidConfig; }
            set { _isValidConfig = value; }
        }

        public bool IsValidLicense
        {
            get { return _isValidLicense; }
            set { _isValidLicense = value; }
        }

        /// <summary>
        /// Computed on every read rather than stored, so it changes as soon as either flag changes.
        /// </summary>
        public bool IsInitialized
        {
            get { return IsValidConfig && IsValidLicense; }
        }

        public bool CheckLicense
        {
            get { return _checkLicense; }
            set { _checkLicense = value; }
        }

        public VelvaTo.Core.Interfaces.IDTO DTO { get; set; }

        /// <summary>
        /// HttpUtility
        /// </summary>
        public IHttpUtility HttpUtility { get; set; }

        public bool Debug { get; set; }

        // Initialization Methods
        private bool isRunningFromVisualStudio()
        {
            return true;
        }

        /// <summary>
        /// Order matters here: file logging is configured before anything else so later failures
        /// are recorded, and the database-specific setup inside the chosen path must finish before
        /// IsInitialized is tested. Timer handlers are attached with +=, so calling Init twice on
        /// one instance attaches each handler twice.
        /// </summary>
        public void Init(string appSecret, string appName, string appVersion, bool extensibility, bool enableAppCenter = true, bool enableRestartSageAPITimer = false, bool canShowMessages = true, bool openSettingsForm = false, bool openSmartLabelForm = false, Action applicationIsRunningMethod = null, bool exitOnError = false, StartupModule moduleParameters = null)
        {
            _appName = appName;
            _appVersion = appVersion;

            Engine = new Engine(this);

            // Please keep this event. This way it can be handled by controllers
            ShutdownApplication += delegate (object sender, EventArgs a) { };

            // File logging is set up now; database logging is added later in InitSQLServerClient,
            // once a connection string exists.
            LogController = new LogController(this);
            LogController.SetupNLog();
            LogController.DoConfigNLogWriteToFile();

            // DTO for Sage Data
            DTO = new SQLUtility(this);

            // The extensibility path skips ConfigController, while the API path creates and
            // initializes it first; both then call InitSQLServerClient.
            if (extensibility)
            {// Sage Extensibility
                InitExtensibility(moduleParameters);
            }
            else
            {// API instance
                InitAPI(canShowMessages: canShowMessages, exitOnError: exitOnError, moduleParameters: moduleParameters);
            }

            // In order to run the app in extensibility mode the app needs to be intialized properly
            if (IsInitialized)
            {
                this.FrameworkControllers = new FrameworkControllers(this);
                this.SageControllers = new SageControllers(this);
                
                // WebAPI is running only if SelfHostAPI is set
                if (SelfHostAPI)
                {
                    // The static reference is set before WebAPIController is constructed, so
                    // anything that reads Shared.SmartApp during that construction already finds
                    // this instance.
                    Shared.SmartApp = this;
                    WebAPI = new WebAPIController(this);                
                }

                // Extensibility & API Timer to restart SageAPi on user defined interval => Restart seems to fix any stale static data
                if (enableRestartSageAPITimer)
                {
                    Engine.RestartSageAPITimer.Enabled = true;
                    // Stopping and disabling the timer before the restart keeps a slow restart
                    // from overlapping the next Elapsed event. If RestartSageAPI throws, the lines
                    // that re-enable the timer are skipped and it stays stopped.
                    Engine.RestartSageAPITimer.Elapsed += delegate (object sender, System.Timers.ElapsedEventArgs e) {
                        Engine.RestartSageAPITimer.Stop();
                        Engine.RestartSageAPITimer.Enabled = false;
                        Engine.RestartSageAPI();
                        Engine.RestartSageAPITimer.Enabled = true;
                        Engine.RestartSageAPITimer.Start();
                    };
                    Engine.RestartSageAPITimer.Start();
                }

                // Timer that periodically runs the provided application method
                if (applicationIsRunningMethod != null)
                {
                    Engine.ApplicationIsRunning.Enabled = true;
                    // Same stop-run-restart pattern, but the callback is wrapped in try/catch, so
                    // a throwing application method is logged and the timer still restarts for the
                    // next tick.
                    Engine.ApplicationIsRunning.Elapsed += delegate (object sender, ElapsedEventArgs e) {
                        Engine.ApplicationIsRunning.Stop();
                        Engine.ApplicationIsRunning.Enabled = false;
                        try
                        {
                            applicationIsRunningMethod();
                        }
                        catch(Exception ex)
                        {
                            Logger.Error(ex, "Failed execute provided method");
                        }
                      
                        Engine.ApplicationIsRunning.Enabled = true;
                        Engine.ApplicationIsRunning.Start();
                    };
                    Engine.ApplicationIsRunning.Start();
                }
            }

            // License check timer for API instances
            if (!extensibility)
            {
                // Runs for every API instance whether or not IsInitialized was true, so license
                // checks continue even after a failed start.
                Engine.LicenseCheckTimer.Enabled = true;

                // The timer is stopped for the duration of LicenseCheck so checks never run in
                // parallel; a throw from LicenseCheck leaves the timer stopped.
                Engine.LicenseCheckTimer.Elapsed +=
                delegate (object sender, ElapsedEventArgs e)
                {
                    Engine.LicenseCheckTimer.Stop();
                    Engine.LicenseCheckTimer.Enabled = false;

                    bool result = Engine.LicenseCheck();

                    Engine.LicenseCheckTimer.Enabled = true;
                    Engine.LicenseCheckTimer.Start();
                };

                Engine.LicenseCheckTimer.Start();
            }

            //Inits the DI (Unity) container at the very end => now the services are associated to the type of object that initialized the SmartApp
            UnityController.SmartApp = this;
            // Registration happens after every controller above exists, so registered types
            // resolve against a fully built SmartApp.
            UnityController.RegisterTypes();

            //Calling the OnSmartAppReady() method of EventManagerController
            EventManagerController.OnSmartAppReady();

        }

        /// <summary>
        /// Convenience overload that rejects a null argument with ArgumentNullException, then
        /// forwards every field positionally to the full Init.
        /// </summary>
        public void Init(SmartAppInitParameters smartAppInitParameters)
        {
            if (smartAppInitParameters == null)
            {
                throw new ArgumentNullException(nameof(smartAppInitParameters));
            }

            Init(smartAppInitParameters.AppSecret, smartAppInitParameters.AppName, smartAppInitParameters.AppVersion,
                smartAppInitParameters.Extensibility, smartAppInitParameters.EnableAppCenter, smartAppInitParameters.EnableRestartSageAPITimer,
                smartAppInitParameters.CanShowMessages, smartAppInitParameters.OpenSettingsForm, smartAppInitParameters.OpenSmartLabelForm,
                smartAppInitParameters.ApplicationIsRunningMethod, smartAppInitParameters.ExitOnError, smartAppInitParameters.ModuleParameters);
        }

        /// <summary>
        /// The extensibility path always passes canShowMessages as true to InitSQLServerClient,
        /// whatever the caller passed to Init.
        /// </summary>
        public void InitExtensibility(StartupModule moduleParameters = null)
        {
            if (isRunningFromVisualStudio())
            {
                InitSQLServerClient(true, moduleParameters);
            }
        }

        public void InitAPI(bool canShowMessages = true, bool exitOnError = false, StartupModule moduleParameters = null)
        {
            // Config is created and initialized before InitSQLServerClient, which reads Parameters
            // as ConfigParameters.
            Config = new ConfigController(this);
            Config.Init(canShowMessages);

            if (isRunningFromVisualStudio())
            {
                InitSQLServerClient(canShowMessages, moduleParameters);
            }
        }

        /// <summary>
        /// All failures inside are caught and logged, so Init continues after a failure here and
        /// only IsInitialized decides whether controllers are created. A null Parameters ends in a
        /// NullReferenceException, and a value of the wrong type ends in an InvalidCastException;
        /// both are caught below.
        /// </summary>
        void InitSQLServerClient(bool canShowMessages = true, StartupModule moduleParameters = null)
        {
            try
            {
                var _p = (Models.ConfigParameters)Parameters;

                // For example, Server "SRV", Database "DB" and UseWindowsAuth true give "Data
                // Source=SRV;Initial Catalog=DB;Integrated Security=True". With it false, "User
                // ID=" and "Password=" entries replace Integrated Security.
                _connectionString = _p.UseWindowsAuth ? $"Data Source={_p.Server};Initial Catalog={_p.Database};Integrated Security=True" : $"Data Source={_p.Server};Initial Catalog={_p.Database};User ID={_p.Username};Password={_p.Password}";

                // The first entry whose AppName matches exactly wins; duplicates after it are
                // ignored.
                LicenseSettings = LicenseUtility.LicenseSettings.FirstOrDefault(x => x.AppName == _appName);

                // With no matching settings, shutdown is signalled and none of the remaining setup
                // runs: no tables, database logging, licensing or modules.
                if (LicenseSettings == null)
                {
                    Logger.Error(Global.ErrorAppLicenseNotFound.Replace("{AppName}", _appName));
                    ShutdownApplication?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // Zero means unset. With _apiPort 0 and WebAPIPort 8080 the port becomes 8080,
                    // while a caller-supplied 9000 is kept.
                    if (_apiPort == 0)
                    {
                        _apiPort = LicenseSettings.WebAPIPort;
                    }

                    // Same fallback rule for the protocol: a null or empty value takes the license
                    // setting, and any other value is kept.
                    if (string.IsNullOrEmpty(_apiProtocol))
                    {
                        _apiProtocol = LicenseSettings.WebAPIProtocol;
                    }

                    //Creates the UXSDT tables if they don't already exist
                    if (new SQLUtility(this).CreateUXSDTables() == false) // Create UXSDT tables for custom SQL - we can do this only after the connection string has been defined and the license is initialized properly
                    {
                        // A false result from table creation logs the method name and signals
                        // shutdown instead of continuing with logging and licensing.
                        Logger.Info($"Closing {GetType().Name}::{MethodInfo.GetCurrentMethod().Name}");
                        ShutdownApplication?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        // Create te DB connection string for logging
                        LogController.DoConfigNLogWriteToDatabase(GetPropertiesFromConnectionString(_connectionString).ToString());
                        // System, Thread and Task exception handling
                        LogController.RegisterExceptionHandlers();
                        // Delete old log
                        bool ret = LogController.DeleteOldLogsIfDue();

                        // Licensing is started only after database logging and the exception
                        // handlers are in place, so its failures reach both log targets.
                        Licensing = new LicensingController(this, canShowMessages);
                        Licensing.Init(true, false);

                        Settings = new SettingsController(this);

                        SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY"); // SyncFusion

                        // Passing false ignores user overrides of the Windows regional settings.
                        // Only the current thread changes, so timer callbacks on pool threads keep
                        // their own culture.
                        System.Globalization.CultureInfo customCulture = new System.Globalization.CultureInfo("en-US", false);
                        System.Threading.Thread.CurrentThread.CurrentCulture = customCulture;
                        System.Threading.Thread.CurrentThread.CurrentUICulture = customCulture;

                        // Detect SQLServer
                        if (moduleParameters != null)
                        {
                            // Set before InitializeModules so every module's Initialize call
                            // receives the database type.
                            moduleParameters.DatabaseType = DatabaseTypeUniversal.SQLServer;
                        }

                        InitializeModules(moduleParameters);
                    }                    
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception inside try-catch block at SmartApp::InitSQLServerClient");
            }
            finally
            {
                // Runs on success, on a handled shutdown and after a caught exception alike, so
                // this line alone does not indicate success.
                Logger.Info("InitSQLServerClient Completed");
            }
        }

        public void RestartAPI()
        {
            SmartResponse execResult = Engine.ExecuteWhileInvoke(() =>
            {
                return null;
            });
        }

        /// <summary>
        /// Scans only the assemblies the entry assembly references directly: not the entry assembly
        /// itself and not their own references. A failure in one assembly is logged and the loop
        /// moves on to the next assembly.
        /// </summary>
        public void InitializeModules(StartupModule moduleParameters = null)
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly == null)
            {
                // The entry assembly can be null, for example when the process was started by
                // unmanaged code; in that case no modules are loaded at all.
                Logger.Warn("Entry assembly was null. Startup modules will not be loaded.");
                return;
            }

            foreach (var assemblyName in entryAssembly.GetReferencedAssemblies())
            {
                try
                {
                    var assembly = Assembly.Load(assemblyName);


                    // Keeps only concrete types assignable to IStartupModule; interfaces and
                    // abstract classes cannot be instantiated.
                    var moduleTypes = assembly.GetTypes().Where(
                        x => typeof(IStartupModule).IsAssignableFrom(x) &&
                            !x.IsInterface && !x.IsAbstract);

                    foreach (var type in moduleTypes)
                    {
                        // Check if constructor takes ISmartApp as argument
                        var constructor = type.GetConstructor(new[] { typeof(VelvaTo.Core.Interfaces.ISmartApp) });
                        // Prefers a constructor taking a Core ISmartApp and passes this instance.
                        // Otherwise it needs a public parameterless constructor; without one,
                        // Activator throws, the generic catch logs it, and the remaining types of
                        // that assembly are skipped.
                        var module = constructor != null ? (IStartupModule)constructor.Invoke(new object[] { this }) : (IStartupModule)Activator.CreateInstance(type);
                        // The return value of Initialize is not checked, so a module reporting
                        // failure does not stop the others.
                        var res = module.Initialize(moduleParameters);
                    }
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // GetTypes throws this when some types fail to load; the message collects each
                    // loader error, and for missing files it adds the file name, the fusion log
                    // and any inner message.
                    var sb = new StringBuilder();
                    sb.AppendLine("Could not load type.");
                    sb.AppendLine("Loader errors: ");
                    sb.AppendLine($"Assembly: {assemblyName.Name}");
                    sb.AppendLine("----------");

                    foreach (Exception loaderException in ex.LoaderExceptions)
                    {
                        sb.AppendLine(" - " + loaderException.Message);

                        FileNotFoundException fileNotFoundException = loaderException as FileNotFoundException;

                        if (fileNotFoundException != null)
                        {
                            sb.AppendLine();
                            sb.AppendLine("[DETAILS]");
                            sb.AppendLine($"File name: {fileNotFoundException.FileName}");
                            sb.AppendLine($"Fusion log: {fileNotFoundException.FusionLog}");
                        }

                        if (loaderException.InnerException != null)
                        {
                            sb.AppendLine("---- Inner exception ----: " + loaderException.InnerException.Message);
                        }

                        sb.AppendLine("----------");
                    }

                    Logger.Error(sb.ToString(), "Load module failed for " + assemblyName.Name);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Load module failed for " + assemblyName.Name);
                }
            }
        }

        public enum DatabaseProviders
        {
            SQLNCLI = 0,
            SQLOLEDB = 1
        }

        /// <summary>
        /// The only member has value 4, so the default value 0 of a SageProduct field is not a
        /// named member.
        /// </summary>
        public enum SageProduct
        {
            SQLServerGC = 4
        }

        public List<string> DirectoriesAssemblyResolve { get; set; } = new List<string>(); //contains all the directories where he AssemblyResolve should search for dll assemblies
    }
}
