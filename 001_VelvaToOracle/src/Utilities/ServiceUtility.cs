using System;
using System.Linq;
using System.Reflection;
using System.Configuration;
using System.IO;
using System.ServiceProcess;
using VelvaTo.Oracle.Interfaces;

namespace VelvaTo.Oracle.Utilities
{
    /// <summary>
    /// Classe Utility com funcionalidades para serviços Windows
    /// </summary>
    public class ServiceUtility
    {
        /// <summary>
        /// Smart App
        /// </summary>
        private ISmartApp m_smartApp = null;

        /// <summary>
        /// Construtor da classe.
        /// </summary>
        /// <param name="smartApp">App Instance</param>
        public ServiceUtility(ISmartApp smartApp)
        {
            m_smartApp = smartApp;
        }

        /// <summary>
        /// Método responsável por recuperar o nome do serviço que está rodando
        /// </summary>
        /// <param name="assembly">Assembly correto para entregar as configurações. Normalmente, passar <code>Assembly.GetEntryAssembly()</code></param>
        /// <returns>Nome do serviço que está rodando ou string.Empty caso aconteça algum problema</returns>
        public string GetRunningServiceName(Assembly assembly)
        {
            string result = string.Empty;

            try
            {
                // The assembly name is assumed to equal the executable file name, so the config
                // path is built as "<dir>\<name>.exe".
                string exeName = assembly.GetName().Name;

                Configuration config = ConfigurationManager.OpenExeConfiguration(Path.GetDirectoryName(assembly.Location) + "\\" + exeName + ".exe");
                if (config != null)
                {
                    var settings = config.AppSettings;

                    if (settings != null)
                    {
                        // Both keys must exist in appSettings; a missing key throws here and ends
                        // in the catch, returning an empty string.
                        string servicedescription = settings.Settings["ServiceDescription"].Value;
                        string servicename = settings.Settings["ServiceName"].Value;

                        if (!string.IsNullOrWhiteSpace(servicedescription))
                        {
                            if (!string.IsNullOrWhiteSpace(servicename))
                            {
                                // Example: exe "Agent", ServiceName "Sync", description "Nightly"
                                // gives "Agent\nSync - Nightly".
                                result = exeName + "\n" + servicename + " - " + servicedescription;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMsg = "Exception: " + ex.Message +
                " Inner Exception: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) +
                " StackTrace: " + ex.StackTrace + "\n";
                // Errors are logged, not thrown, so callers only ever see an empty result on
                // failure.
                m_smartApp.Logger.Error(errorMsg);
            }

            return result;
        }

        /// <summary>
        /// Método responsável verificar se um serviço especificado está rodando
        /// </summary>
        /// <param name="serviceName">Nome do serviço</param>
        /// <returns>Se o serviço está executando</returns>
        public bool ServiceIsRunning(string serviceName)
        {
            bool result = false;

            try
            {
                // The match on ServiceName is exact and case-sensitive; when no service matches,
                // sc is null and the using block skips disposal.
                using (ServiceController sc = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName))
                {
                    if (sc != null)
                    {
                        // Any state other than Stopped counts as running, including StartPending,
                        // StopPending and Paused.
                        result = sc.Status != ServiceControllerStatus.Stopped;
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMsg = "Exception: " + ex.Message +
                    " Inner Exception: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) +
                    " StackTrace: " + ex.StackTrace + "\n";
                // Failures such as access denied are logged and reported as not running.
                m_smartApp.Logger.Error(errorMsg);
            }

            return result;
        }
    }
}
