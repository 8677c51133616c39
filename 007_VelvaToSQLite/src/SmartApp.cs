/*
 * Starts an application against a SQLite database and wires up its logging, licensing, settings,
 * controllers and plug-in modules. Init builds the Engine and file logging, then takes the
 * extensibility path or the API path; the API path loads configuration first, and both paths reach
 * InitSmartApp. InitSmartApp builds the connection string from Parameters, finds the licence entry
 * for the app name, creates tables and switches logging to the database. It then sets up licensing
 * and settings, sets the thread culture and loads startup modules from referenced assemblies by
 * reflection. Back in Init, controllers, the optional Web API and the repeating timers are created
 * only if both IsValidConfig and IsValidLicense are true. The class serves three ISmartApp
 * interfaces, and the SQL Server one gets a null engine and null controllers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using NLog;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Models;
using VelvaTo.SQLite.Controllers;
using VelvaTo.SQLite.Interfaces;
using VelvaTo.SQLite.Models;
using VelvaTo.SQLite.Utilities;
using Syncfusion.Licensing;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using Owin;
using VelvaTo.Core.Utilities;
using LicenseUtility = VelvaTo.SQLServer.Utilities.LicenseUtility;
using WebAPIController = VelvaTo.SQLServer.Controllers.WebAPIController;

namespace VelvaTo.SQLite
{
    public class SmartApp : Core.Interfaces.ISmartApp, SQLite.Interfaces.ISmartApp, SQLServer.Interfaces.ISmartApp
    {
        public enum DatabaseProviders { SQLNCLI, SQLOLEDB }

        public enum SageProduct { SQLiteGC = 4 }

        // This will be Enums.Enums.DatabaseTypeUniversal (MSSQLServer, SQLite etc)
        public Core.Enums.Enums.DatabaseTypeUniversal DatabaseType { get; set; } = Core.Enums.Enums.DatabaseTypeUniversal.SQLite;

        // Container to hold application parameters
        public object Parameters { get; set; }

        // Application Name, AppName
        public string _appName { get; set; }

        // Path to the database
        public string _pathToDatabase { get; set; }

        // WindowsService Name, ServiceName
        public string _serviceName { get; set; }

        // WindowsService Dependencies
        public List<string> _serviceDependencies { get; set; }

        public string _licenseKey { get; set; }

        // Application Version, AppVersion
        public string _appVersion { get; set; }

        // ActivProduct, SageProduct, etc
        public SageProduct _sageProduct { get; set; }

        // Activ.CompanyID, SageCompanyID
        public string _sageCompanyID { get; set; }

        public string _pathToLicense { get; set; }

        public string _machineID { get; set; }
        public string _fiscalNumber { get; set; }

        public bool SelfHostAPI { get; set; } = false;

        public int _apiPort { get; set; } = 0;

        public string _apiProtocol { get; set; } = "http";

        internal string _connectionString { get; private set; }

        // This is the standard logger for NLog...
        public NLog.Logger Logger { get; set; } = LogManager.GetCurrentClassLogger();

        // Controllers
        public Engine Engine { get; set; }
        public Core.Models.License License { get; set; }
        public Core.Interfaces.ISettingsController Settings { get; set; }
        public SQLite.Interfaces.ISageControllers SageControllers { get; set; }

        /// <summary>
        /// Explicit Core interface view of the SQLite controllers; the setter casts, so assigning
        /// an object that does not implement the SQLite ISageControllers throws
        /// InvalidCastException.
        /// </summary>
        Core.Interfaces.ISageControllers Core.Interfaces.ISmartApp.SageControllers
        {
            get { return SageControllers; }
            set { SageControllers = (SQLite.Interfaces.ISageControllers)value; }
        }

        // The SQL Server part's Web API host, filters and licence catalogue take the app through its
        // interface; a SQLite app has no SQL Server engine or controllers.
        SQLServer.Controllers.Engine SQLServer.Interfaces.ISmartApp.Engine { get => null; set { } }
        SQLServer.Interfaces.ISageControllers SQLServer.Interfaces.ISmartApp.SageControllers { get => null; set { } }
        /// <summary>
        /// Shares the one Licensing instance with the SQL Server interface; the setter casts to the
        /// SQLite licensing type and throws on any other implementation.
        /// </summary>
        SQLServer.Interfaces.ILicensing<Core.Models.License> SQLServer.Interfaces.ISmartApp.Licensing
        {
            get { return Licensing; }
            set { Licensing = (SQLite.Interfaces.ILicensing<Core.Models.License>)value; }
        }

        public string PDFDestinationFolder { get; set; }

        public Core.Controllers.FrameworkControllers FrameworkControllers { get; set; }
        public WebAPIController WebAPI { get; set; }

        /// <summary>
        /// Directory of the first module of the executing assembly, worked out once when the
        /// instance is constructed.
        /// </summary>
        public string appPath { get; set; } = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        public bool displayErrors { get; set; } = true;
        public List<string> xAPIKeys { get; set; } = new List<string>();
        public ConfigController Config { get; set; }
        public SQLite.Interfaces.ILicensing<Core.Models.License> Licensing { get; set; }
        public LicenseSettings LicenseSettings { get; set; }
        public LogController LogController { get; set; }
        public bool SageApiNeedsRestart { get; set; } = false;
        public bool SageApiIsRestarting { get; set; } = false;
        public bool LicenseIsBeingChecked { get; set; } = false;
        public bool IsValidConfig { get; set; } = true;
        public bool IsValidLicense { get; set; } = false;
        /// <summary>
        /// IsValidLicense starts false, so this stays false until licensing sets it, whatever
        /// IsValidConfig holds.
        /// </summary>
        public bool IsInitialized { get { return IsValidConfig && IsValidLicense; } }
        public bool CheckLicense { get; set; } = true;

        // Triggered if for some reason the application needs to be shut down.
        public event EventHandler ShutdownApplication;

        private bool checkConfig()
        {
            return true;
        }

        public void Init(string appSecret, string appName, string appVersion, bool extensibility, bool enableAppCenter = true, bool enableRestartSageAPITimer = false, bool canShowMessages = true, bool openSettingsForm = false, bool openSmartLabelForm = false, Action applicationIsRunningMethod = null, bool exitOnError = false, StartupModule moduleParameters = null)
        {
            _appName = appName;
            _appVersion = appVersion;
            Engine = new Engine(this);
            // An empty subscriber means ShutdownApplication always has at least one handler, so
            // raising it never finds the event null.
            ShutdownApplication += (sender, e) => { };
            LogController = new LogController(this);
            LogController.SetupNLog();
            LogController.DoConfigNLogWriteToFile();
            // DTO is assigned before either init path runs; InitSmartApp builds its own separate
            // SQLUtility for table creation.
            DTO = new SQLUtility(this);
            if (extensibility) { InitExtensibility(moduleParameters); } else { InitAPI(canShowMessages, exitOnError, moduleParameters); }
            // Depends on the licence state left by the init path; if InitSmartApp returned early,
            // no controllers, Web API or timers other than the licence check are created.
            if (IsInitialized)
            {
                FrameworkControllers = new Core.Controllers.FrameworkControllers(this);
                SageControllers = new SageControllers(this);
                // The static Shared.SmartApp reference is set before the Web API controller is
                // constructed, and only when self-hosting is requested.
                if (SelfHostAPI) { Shared.SmartApp = this; WebAPI = new WebAPIController(this); }
                if (enableRestartSageAPITimer)
                {
                    Engine.RestartSageAPITimer.Enabled = true;
                    Engine.RestartSageAPITimer.Elapsed += (sender, e) =>
                    {
                        Engine.RestartSageAPITimer.Stop();
                        Engine.RestartSageAPITimer.Enabled = false;
                        Engine.RestartSageAPI();
                        Engine.RestartSageAPITimer.Enabled = true;
                        Engine.RestartSageAPITimer.Start();
                    };
                    Engine.RestartSageAPITimer.Start();
                }
                // The callback is wrapped in try/catch so that one failing run is logged and the
                // timer is still re-enabled and restarted.
                if (applicationIsRunningMethod != null)
                {
                    Engine.ApplicationIsRunning.Enabled = true;
                    Engine.ApplicationIsRunning.Elapsed += (sender, e) =>
                    {
                        Engine.ApplicationIsRunning.Stop();
                        Engine.ApplicationIsRunning.Enabled = false;
                        try { applicationIsRunningMethod(); } catch (Exception ex) { Logger.Error(ex, "Error while running the application before initialization, see exception."); }
                        Engine.ApplicationIsRunning.Enabled = true;
                        Engine.ApplicationIsRunning.Start();
                    };
                    Engine.ApplicationIsRunning.Start();
                }
            }
            // The licence check timer runs on the API path even when initialization failed, so a
            // licence that becomes valid later is still checked; the extensibility path never gets
            // it.
            if (!extensibility)
            {
                Engine.LicenseCheckTimer.Enabled = true;
                Engine.LicenseCheckTimer.Elapsed += (sender, e) =>
                {
                    Engine.LicenseCheckTimer.Stop();
                    Engine.LicenseCheckTimer.Enabled = false;
                    bool check = Engine.LicenseCheck();
                    Engine.LicenseCheckTimer.Enabled = true;
                    Engine.LicenseCheckTimer.Start();
                };
                Engine.LicenseCheckTimer.Start();
            }
            // These steps run on every path, including after an early return from InitSmartApp, so
            // dependency registration and the ready event happen even when the app is not
            // initialized.
            UnityController.SmartApp = this;
            UnityController.RegisterTypes(); // Register application dependencies
            EventManagerController.OnSmartAppReady();
        }

        public void Init(SmartAppInitParameters smartAppInitParameters)
        {
            // The argument is checked before any state is touched; the fields are then forwarded
            // in the same order as the positional overload's parameters.
            if (smartAppInitParameters == null) { throw new ArgumentNullException("smartAppInitParameters"); }
            Init(smartAppInitParameters.AppSecret, smartAppInitParameters.AppName, smartAppInitParameters.AppVersion, smartAppInitParameters.Extensibility, smartAppInitParameters.EnableAppCenter, smartAppInitParameters.EnableRestartSageAPITimer, smartAppInitParameters.CanShowMessages, smartAppInitParameters.OpenSettingsForm, smartAppInitParameters.OpenSmartLabelForm, smartAppInitParameters.ApplicationIsRunningMethod, smartAppInitParameters.ExitOnError, smartAppInitParameters.ModuleParameters);
        }

        protected virtual void OnDataReady(EventArgs e)
        {
            // With no subscribers the null-conditional call does nothing.
            DataReady?.Invoke(this, e);
        }

        public event EventHandler DataReady;

        public void InitExtensibility(StartupModule moduleParameters = null)
        {
            // The extensibility path skips ConfigController and always passes true for
            // canShowMessages.
            if (checkConfig()) { InitSmartApp(true, moduleParameters); } else { return; }
        }

        public void InitAPI(bool canShowMessages = true, bool exitOnError = false, StartupModule moduleParameters = null)
        {
            // Configuration must be loaded before InitSmartApp, which reads Parameters as
            // ConfigParameters.
            Config = new ConfigController(this);
            Config.Init(canShowMessages);
            if (checkConfig()) { InitSmartApp(canShowMessages, moduleParameters); } else { return; }
        }

        private void InitSmartApp(bool canShowMessages = true, StartupModule moduleParameters = null)
        {
            try
            {
                // Set connection string settings
                _connectionString = @"Data Source=" + ((ConfigParameters)Parameters).PathToDatabase + @";Version=3;MultipleActiveResultSets=True;";

                // The first entry whose AppName matches exactly (case-sensitive) is used; no match
                // means no licence entry.
                LicenseSettings = LicenseUtility.LicenseSettings.FirstOrDefault(x => x.AppName == _appName);

                // Without the license we cannot run the AddOn
                if (LicenseSettings == null)
                {
                    Logger.Error(Core.Localization.Global.ErrorAppLicenseNotFound.Replace("{AppName}", _appName));
                    // Subscribers are told to shut down, and the finally block still writes the
                    // completion log.
                    ShutdownApplication?.Invoke(this, EventArgs.Empty);
                    return;
                }

                // An explicit port wins; 0 means take the port from the licence entry. The
                // protocol defaults to http, so the licence protocol is used only when it has been
                // set to null or empty.
                if (_apiPort == 0) { _apiPort = LicenseSettings.WebAPIPort; }
                if (string.IsNullOrEmpty(_apiProtocol)) { _apiProtocol = LicenseSettings.WebAPIProtocol; }

                // When table creation reports false, the app shuts down before logging moves to
                // the database; the completion message is then logged twice, here and in finally.
                if (!new SQLUtility(this).CreateUXSDTables())
                {
                    Logger.Info("Application " + GetType().Name + " has finished executing " + MethodBase.GetCurrentMethod().Name);
                    ShutdownApplication?.Invoke(this, EventArgs.Empty);
                    return;
                }

                // Configure logging to write to the database now...
                LogController.DoConfigNLogWriteToDatabase(SQLUtility.GetPropertiesFromConnectionString(_connectionString).ToString());

                LogController.RegisterExceptionHandlers();

                bool result = LogController.DeleteOldLogsIfDue();

                // Licensing is created after database logging is active, so its messages go to the
                // database log.
                Licensing = new LicensingController(this, canShowMessages);
                Licensing.Init(true, false);

                Settings = new SettingsController(this);

                SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

                // The Greek culture is set for the calling thread only, not as a process default,
                // so other threads keep their own culture.
                CultureInfo ci = new CultureInfo("el-GR", false);
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;

                // Modules are told the database type is SQLite before they receive the parameters;
                // a null parameter object is passed on unchanged.
                if (moduleParameters != null)
                {
                    moduleParameters.DatabaseType = Core.Enums.Enums.DatabaseTypeUniversal.SQLite;
                }

                // We need this to relay the parameters to the modules.
                InitializeModules(moduleParameters);
            }
            catch (Exception ex)
            {
                // Any failure in the steps above ends initialization here, and the finally block
                // then also writes an info entry for the same method.
                Logger.Error(ex, "Application " + GetType().Name + " has finished executing " + MethodBase.GetCurrentMethod().Name);
            }
            finally
            {
                Logger.Info("Application " + GetType().Name + " has finished executing " + MethodBase.GetCurrentMethod().Name);
            }
        }

        public void RestartAPI()
        {
            Engine.ExecuteWhileInvoke(() =>
            {
                return null;
            });
        }

        public void InitializeModules(StartupModule moduleParameters = null)
        {
            
            // GetEntryAssembly returns null when the process was not started from a managed
            // executable, and in that case no modules are loaded.
            Assembly entryAssembly = Assembly.GetEntryAssembly();

            if (entryAssembly == null)
            {
                Logger.Warn("Application " + GetType().Name + " has finished executing " + MethodBase.GetCurrentMethod().Name + ". Entry Assembly cannot be null. Please verify your initialisation.");
                return;
            }

            //! Loads all the referenced assemblies that implement IStartupModule interface.
            foreach (AssemblyName assemblyName in entryAssembly.GetReferencedAssemblies())
            {
                // The try covers one assembly at a time: a failure stops the remaining modules of
                // that assembly, but scanning moves on to the next assembly.
                try
                {
                    //! Find all the types that implement IStartupModule
                    IEnumerable<Type> startupModuleTypes = Assembly.Load(assemblyName).GetTypes().Where(type => typeof(IStartupModule).IsAssignableFrom(type) && !type.IsInterface && !type.IsAbstract);

                    //! Loop through the modules
                    foreach (Type type in startupModuleTypes)
                    {
                        // Create an instance of the IStartupModule using reflection
                        // Create an instance of the class. Find a constructor that accepts ISmartApp as a parameter.
                        IStartupModule moduleInstance;

                        //! Create the instance based on the class implementation of IStartupModule
                        ConstructorInfo constructorInfo = type.GetConstructor(new Type[] { typeof(Core.Interfaces.ISmartApp) });
                        // A public constructor taking exactly the Core ISmartApp gets this
                        // instance; otherwise Activator needs a public parameterless constructor
                        // and throws if there is none, which the general catch logs.
                        if (constructorInfo != null)
                        {
                            moduleInstance = (IStartupModule)constructorInfo.Invoke(new object[] { this });
                        }
                        //! There is no constructor with ISmartApp as a parameter. Create a simple instance using the default constructor.
                        else
                        {
                            moduleInstance = (IStartupModule)Activator.CreateInstance(type);
                        }

                        // Let the module initialize.
                        bool isInitialized = moduleInstance.Initialize(moduleParameters);
                    }
                }
                catch (ReflectionTypeLoadException exception)
                {
                    // GetTypes failed for part of the assembly; each loader exception is listed
                    // with its message, file name and fusion log for missing files, and any inner
                    // message.
                    StringBuilder message = new StringBuilder();

                    message.AppendLine("---");

                    message.AppendLine("Loader Exceptions for: " + assemblyName.Name);
                    message.AppendLine("---");
                    foreach (Exception loaderException in exception.LoaderExceptions)
                    {
                        message.AppendLine("- Message: " + loaderException.Message);

                        if (loaderException is FileNotFoundException)
                        {
                            FileNotFoundException fileNotFoundException = (FileNotFoundException)loaderException;

                            message.AppendLine("--- Fusion Log:");
                            message.AppendLine("File name: " + fileNotFoundException.FileName);
                            message.AppendLine("Full log: " + fileNotFoundException.FusionLog);
                        }

                        if (loaderException.InnerException != null)
                        {
                            message.AppendLine("+ Inner message: " + loaderException.InnerException.Message);
                        }

                        message.AppendLine("---");
                    }

                    Logger.Error(message.ToString(), "Exception while loading module : " + assemblyName.Name);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception, "Exception while loading module : " + assemblyName.Name);
                }
            }
        }

        public Core.Interfaces.IDTO DTO { get; set; }
        public Core.Interfaces.IHttpUtility HttpUtility { get; set; }

        public bool Debug { get; set; } = false;

        public List<string> DirectoriesAssemblyResolve { get; set; } = new List<string>();
    }
}
