using VelvaTo.SQLite.Interfaces;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace VelvaTo.SQLite.Utilities
{
    public class ServiceUtility
    {

        // Private Variables
        private ISmartApp smartApp;

        #region CTORs

        /// <summary>
        /// Constructor for utility methods class.
        /// </summary>
        /// <param name="smartApp"></param>
        public ServiceUtility(ISmartApp smartApp)
        {
            this.smartApp = smartApp;

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Retrieves service name specified in service config app domain file for a given assembly.
        /// </summary>
        /// <param name="assembly">Assembly to return service name for.</param>
        /// <returns>Service name as string.</returns>
        public string GetRunningServiceName(Assembly assembly)
        {
            string serviceName = string.Empty;

            // Encapsulates entire method in a try/catch so if one occurs we can log it.            
            try
            {
                string fileName = assembly.GetName().Name;
                // The configuration opened is the one belonging to the assembly's own dll in its
                // folder, not the host executable's config.
                Configuration configFile = ConfigurationManager.OpenExeConfiguration(Path.GetDirectoryName(assembly.Location) + @"\" + fileName + ".dll");
                if (configFile != null)
                {
                    // Make sure there are app configuration values present.
                    if (configFile.AppSettings != null)
                    {
                        // Get the ServieName from Service config file.
                        string runMode = configFile.AppSettings.Settings["RunMode"].Value;
                        // A missing key makes the indexer return null, so reading Value throws and
                        // the catch below logs it; the method then returns an empty name.
                        string serviceNamePostFix = configFile.AppSettings.Settings["ServiceNamePostFix"].Value;

                        // Both settings must hold text, otherwise the empty name is returned
                        // without any log entry.
                        if (!string.IsNullOrWhiteSpace(runMode) && !string.IsNullOrWhiteSpace(serviceNamePostFix))
                        {
                            // For an assembly named A with postfix P and run mode M the name is "A
                            // P-M".
                            serviceName = fileName + " " + serviceNamePostFix + "-" + runMode;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the inner exception's message is logged under "Source", and it is left
                // blank when there is no inner exception.
                string errorMessage = "User Error: " + ex.Message + Environment.NewLine + "Source: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + Environment.NewLine + ex.StackTrace + " ";
                this.smartApp.Logger.Error(errorMessage);
            }
            // An empty string means no name could be built; callers should check for it before
            // using the result.
            return serviceName;
        }

        /// <summary>
        /// Returns a value indicating the services running state at time of method call.
        /// </summary>
        /// <param name="serviceName">Name of the service you want to check running status on.</param>
        /// <returns>Boolean value indicating if service is running or not.</returns>
        public bool ServiceIsRunning(string serviceName)
        {
            // Variables.
            bool serviceIsRunning = false;

            // Retrieve collection of services and if the one we want is present, determine current status.
            // Encapsulates entire method in a try/catch so if one occurs we can log it.
            try
            {
                // Find service.
                using (ServiceController serviceController = ServiceController.GetServices().FirstOrDefault(x => x.ServiceName == serviceName))
                {
                    // Determine current services status.
                    if (serviceController != null)
                    {
                        // Any state other than Stopped counts as running, including start or stop
                        // pending and paused.
                        serviceIsRunning = serviceController.Status != ServiceControllerStatus.Stopped;
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "User Error: " + ex.Message + Environment.NewLine + "Source: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + Environment.NewLine + ex.StackTrace + " ";
                this.smartApp.Logger.Error(errorMessage);
            }
            // False is returned both when the service is not installed and when the lookup failed,
            // so callers cannot tell these apart.
            return serviceIsRunning;

        }
        #endregion
    }
}
