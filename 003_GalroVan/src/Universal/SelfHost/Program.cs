/*
 * Starts the self-hosted service in one of three ways. It can export the OpenAPI document and
 * exit, run the service on a thread when a debugger is attached or the session is interactive, or
 * hand it to the Windows service control manager. Config and MethodToRun are passed to the service
 * runner as callbacks. Config reads command-line flags, collects API namespaces, initialises the
 * data provider and publishes its app into Shared for the web controllers. MethodToRun keeps the
 * engine alive.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace GalroVan.Universal.SelfHost
{
    using System.Reflection;
    using VelvaTo.Core.Controllers;
    using VelvaTo.DataProvider;
    using VelvaTo.DataProvider.Utilities;
    using SmartDigit.SmartCashless.Sage;
    using VelvaTo.SQLServer;
    using ServiceRunner = VelvaTo.DataProvider.ServiceRunner;

    public class Program
    {
        private const string ExportOpenApiArgument = "--export-openapi";

        /// <summary>
        /// Created when the class is first used, so Config and MethodToRun work on the same
        /// instance.
        /// </summary>
        private static Service mDataProviderService = new Service();
        private static bool mOpenSettingsForm = false;
        private static bool mOpenSmartLabelForm = false;
        private static Service DataProviderService { get => mDataProviderService; set => mDataProviderService = value; }
        public static bool OpenSettingsForm { get => mOpenSettingsForm; set => mOpenSettingsForm = value; }
        public static bool OpenSmartLabelForm { get => mOpenSmartLabelForm; set => mOpenSmartLabelForm = value; }

        public static void Main(string[] args)
        {
            bool isDebugMode = Debugger.IsAttached;
            bool isInteractive = (isDebugMode || Environment.UserInteractive);

            // The flag is matched case-insensitively anywhere in args. For example,
            // "--export-openapi out.json" writes out.json, while a final "--export-openapi" with
            // nothing after it writes OpenApi.json in the working directory.
            var exportIndex = Array.FindIndex(args, Q => Q.Equals(ExportOpenApiArgument, StringComparison.OrdinalIgnoreCase));

            if (exportIndex >= 0)
            {
                Environment.ExitCode = Export(exportIndex + 1 < args.Length ? args[exportIndex + 1] : "OpenApi.json");
                return;
            }

            if (isInteractive)
            {
                var serviceRunnerDebug = new ServiceRunner(Assembly.GetExecutingAssembly().GetName().Name, Config, MethodToRun);
                serviceRunnerDebug.RunServiceThread(isDebugMode, args,
                    isDebugMode, isInteractive);
            }
            else
            {
                ServiceBase.Run(new ServiceBase[] {
                    new ServiceRunner(Assembly.GetExecutingAssembly().GetName().Name, Config, MethodToRun)});
            }

            // Debug mode implies interactive, so the kill is skipped only under an attached
            // debugger. In every other case, threads still running after the runner returns cannot
            // keep the process alive.
            if (!isInteractive || !isDebugMode)
            {
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Returns the process exit code: 0 after writing the document and printing its full path,
        /// or 1 after any exception, whose text goes to stderr.
        /// </summary>
        private static int Export(string outputPath)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // Only the name and version are set, and this app is used just to render the
                // document.
                var app = new SmartApp
                {
                    _appName = assembly.GetName().Name,
                    _appVersion = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion
                };

                File.WriteAllText(outputPath, SwaggerConfig.ExportDocument(app));
                Console.WriteLine("OpenApi: " + Path.GetFullPath(outputPath));

                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(string.Format("OpenApi export failed: {0}", ex));
                return 1;
            }
        }

        private static void ReadCliSettings(string[] args)
        {
            ConsoleUtility.ReadCLISettings(args, ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None),
                out bool openSettingsFormLocal, out bool openSmartLabelFormLocal);
            OpenSettingsForm = openSettingsFormLocal;
            OpenSmartLabelForm = openSmartLabelFormLocal;
        }

        public static void Config(string[] args)
        {
            // Must run first, because the two form flags it sets are passed into Init below.
            ReadCliSettings(args);

            // The INI value wins. The app setting is read only when the INI controller or its
            // ApiNamespaces entry yields null. Entries are split on ';' and blank ones are
            // skipped, so "a;;b;" adds a and b.
            var apiNamespaces = IniFileController.GetInstance()?.Read("ApiNamespaces")?.Split(';')
                                    ?? ConfigurationManager.AppSettings.Get("ApiNamespaces")?.Split(';');
            if (apiNamespaces != null)
            {
                foreach (var namespaceItem in apiNamespaces.Where(Q => !string.IsNullOrWhiteSpace(Q)))
                {
                    DataProviderService.xAPIKeys.Add(namespaceItem);
                }
            }

            var assembly = Assembly.GetExecutingAssembly();
            DataProviderService.displayErrors = false;
            DataProviderService.Init(new VelvaTo.Core.Models.SmartAppInitParameters(string.Empty, assembly.GetName().Name,
                FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion,
                false, true, false, Environment.UserInteractive, OpenSettingsForm, OpenSmartLabelForm, null, false, new VelvaTo.Core.Models.StartupModule
                {
                    Assembly = typeof(App).Assembly.GetName().Name,
                    Parameters = new VelvaTo.Core.Models.StartupModuleParameters
                    {
                        Offline = false,
                        JsonOffline = string.Empty,
                        CreatePOSFunctions = false
                    }
                }));
            // Publishes the initialised app for AppController's parameterless constructor.
            GalroVan.Universal.Shared.SmartApp = DataProviderService.SmartApp;
        }

        /// <summary>
        /// When the engine should run and initialisation succeeded, this blocks the calling thread
        /// forever on a local event that nothing sets. Otherwise it returns at once.
        /// </summary>
        public static void MethodToRun(bool runEngine)
        {
            if (runEngine)
            {
                if (DataProviderService.IsInitialized)
                {
                    var manualResetEvent = new ManualResetEvent(false);
                    manualResetEvent.WaitOne();
                }
            }
        }
    }
}
