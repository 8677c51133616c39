/*
 * Reads command-line switches into settings and two flags. Each argument that starts with "-sp"
 * has "-sp" removed and is split on commas into name:value items. For example,
 * "-spMachineID:7,OpenSettingsForm:1" stores MachineID = 7 in the app settings and returns
 * openSettingsForm true. Settings are saved once for each such argument, and any exception ends
 * parsing quietly with the flags gathered so far.
 */
using VelvaTo.Core.Controllers;
using System.Configuration;
using System.Linq;

namespace VelvaTo.DataProvider.Utilities
{
    public class ConsoleUtility
    {
        #region REGION CONSOLE APPLICATION
        public static void ReadCLISettings(string[] args, Configuration config, out bool openSettingsForm, out bool openSmartLabelForm)
        {
            // Out parameters cannot be captured inside the ForEach lambda, so the flags are
            // collected in locals and copied out at the end.
            bool openSettingsFormAux = false;
            bool openSmartLabelFormAux = false;
            try
            {
                if (args != null && args.Length > 0)
                {

                    foreach (var arg in args)
                    {
                        if (arg != null && arg.StartsWith("-sp"))
                        {
                            // Replace removes every "-sp" in the argument, not just the leading
                            // one, before the comma split.
                            arg.Replace("-sp", string.Empty)
                                .Split(',')
                                .ToList()
                                .ForEach(fe =>
                                {
                                    if (fe.StartsWith("SageCompanyID:"))
                                    {

                                        // Removing the key first makes the new value replace any
                                        // existing entry.
                                        config.AppSettings.Settings.Remove("SageCompanyID");
                                        config.AppSettings.Settings.Add("SageCompanyID", fe.Replace("SageCompanyID:", string.Empty));
                                    }

                                    if (fe.StartsWith("MachineID:"))
                                    {
                                        config.AppSettings.Settings.Remove("MachineID");
                                        config.AppSettings.Settings.Add("MachineID", fe.Replace("MachineID:", string.Empty));
                                    }

                                    // ServiceName is written to the INI store only while it is
                                    // empty there, so the first value ever given is kept on later
                                    // runs.
                                    if (fe.StartsWith("ServiceName:")
                                    && string.IsNullOrEmpty(IniFileController.GetInstance().Read("ServiceName")))
                                    {
                                        IniFileController.GetInstance().Write("ServiceName", fe.Replace("ServiceName:", string.Empty));
                                    }

                                    // Only the item's prefix matters; any value after the colon,
                                    // even "false", sets the flag.
                                    if (fe.StartsWith("OpenSettingsForm:"))
                                    {
                                        openSettingsFormAux = true;
                                    }

                                    if (fe.StartsWith("OpenSmartLabelForm:"))
                                    {
                                        openSmartLabelFormAux = true;
                                    }

                                    if (fe.StartsWith("SelfHostAPI:"))
                                    {
                                        config.AppSettings.Settings.Remove("SelfHostAPI");
                                        // The stored value is always "true", whatever follows
                                        // "SelfHostAPI:".
                                        config.AppSettings.Settings.Add("SelfHostAPI","true");
                                    }
                                });

                            // The settings are saved after each "-sp" argument, so two such
                            // arguments mean two saves and the later values win.
                            config.Save();
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            // Assigned after the try block, so both out values are set even when parsing threw or
            // args was null or empty, in which case both are false.
            openSettingsForm = openSettingsFormAux;
            openSmartLabelForm = openSmartLabelFormAux;
        }
        #endregion
    }
}
