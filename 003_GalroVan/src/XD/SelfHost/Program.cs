using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

namespace GalroVan.XD.SelfHost
{
    using VelvaTo.Core.Models;
    using VelvaTo.XD;
    using VelvaTo.XD.Utilities;

    /// <summary>
    /// Runs the XD connector as a service: the runner reads the settings and starts the app, then
    /// keeps it running while it is initialised.
    /// </summary>
    public class Program
    {
        private static readonly SmartApp App = new SmartApp();

        public static void Main(string[] args)
        {
            ServiceBase.Run(new ServiceBase[] {
                new ServiceRunner(Assembly.GetExecutingAssembly().GetName().Name, Config, MethodToRun, App)});
        }

        public static void Config(string[] args)
        {
            ConsoleUtility.ReadCLISettings(args, ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None), out _, out _);

            var assembly = Assembly.GetExecutingAssembly();
            // A service has no user to show errors or dialogs to.
            App.displayErrors = false;
            App.Init(new SmartAppInitParameters(string.Empty, assembly.GetName().Name,
                FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion, false, canShowMessages: false));
        }

        /// <summary>
        /// Blocks the runner thread while the app is initialised; otherwise returns and the runner
        /// stops the service.
        /// </summary>
        public static void MethodToRun(bool runEngine)
        {
            if (runEngine && App.IsInitialized)
                new ManualResetEvent(false).WaitOne();
        }
    }
}
