/*
 * Reports on Windows services for the host. One method builds a display string from the
 * appSettings of the executable beside a given assembly. The other asks the Service Control
 * Manager whether a named service is not stopped. Both catch every exception, write it to the
 * ISmartApp logger and fall back to an empty string or false, so callers cannot tell a failure
 * from a negative answer.
 */
using VelvaTo.SQLServer.Interfaces;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace VelvaTo.SQLServer.Utilities
{
    public class ServiceUtility
    {
        private ISmartApp _smartApp;

        public ServiceUtility(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        /// <summary>
        /// Gets running service name concantenated with its version
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public string GetRunningServiceName(Assembly assembly)
        {
            string _result = string.Empty;

            try
            {
                string aseemblyName = assembly.GetName().Name;
                // The path is the assembly's folder plus its name plus ".exe". For a DLL, this
                // reads the config of a same-named executable in that folder.
                var configFile = ConfigurationManager.OpenExeConfiguration(System.IO.Path.GetDirectoryName(assembly.Location) + @"\" + aseemblyName + ".exe");

                if (configFile != null)
                {
                    if (configFile.AppSettings != null)
                    {
                        // A key absent from appSettings yields a null entry, so reading .Value
                        // throws, the catch logs it, and the method returns an empty string.
                        string serviceName = configFile.AppSettings.Settings["ServiceName"].Value;
                        string serviceVersion = configFile.AppSettings.Settings["ServiceVersion"].Value;

                        if (!string.IsNullOrWhiteSpace(serviceName))
                        {
                            if (!string.IsNullOrWhiteSpace(serviceVersion))
                            {
                                // A value is produced only when both settings are non-blank. For
                                // example, assembly "Host", version "2.1" and service "Svc" give
                                // "Host v.2.1 (Svc".
                                _result = aseemblyName + " v." + serviceVersion + " (" + serviceName;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //Logger
                string errorLog = "exMessage: " + ex.Message + "\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + "\nStackTrace: " + ex.StackTrace + "\n";
                _smartApp.Logger.Error(errorLog);
            }
            return _result;
        }

        public bool ServiceIsRunning(string serviceName)
        {
            bool result = false;

            try
            {
                // Discover if the service is running
                using (var windowsService = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName))
                {
                    // The match on ServiceName is exact and case-sensitive. An uninstalled service
                    // gives null and leaves the result false.
                    if (windowsService != null)
                    {
                        // Every status other than Stopped counts as running, including
                        // StartPending, StopPending and Paused.
                        result = windowsService.Status != ServiceControllerStatus.Stopped;
                    }
                }
            }
            catch (Exception ex)
            {
                //Logger
                string errorLog = "exMessage: " + ex.Message + "\nInnerException: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + "\nStackTrace: " + ex.StackTrace + "\n";
                _smartApp.Logger.Error(errorLog);
            }

            return result;
        }
    }
}
