/*
 * Reads command-line arguments that start with "-sp" and hold comma-separated Key:Value pairs.
 * Connection values go into the ini settings, and UI and run-mode flags come back through ref or
 * out parameters. Ini values are written only while their key is still empty, so settings already
 * stored win over the command line.
 */
using NLog;
using VelvaTo.Core.Controllers;
using System;
using System.Configuration;
using System.Linq;

namespace VelvaTo.XD.Utilities
{
    public class ConsoleUtility
    {
        /// <summary>
        /// Example: "-spMachineID:PC01,SilentMode:true" splits into two pairs; it writes MachineID
        /// if that key is unset and sets silentMode to true. Any exception, such as an unknown name
        /// in Enum.Parse, ends processing silently. Flags assigned before the exception keep their
        /// values, and the configuration is not saved.
        /// </summary>
        public static void ReadCLISettings(string[] args, System.Configuration.Configuration config, ref bool openSettingsForm, ref bool openSmartLabelForm, ref bool silentMode, ref bool exitOnError)
        {
            //get arguments configurations and pass to ini file
            try
            {
                var ini = IniFileController.GetInstance();
                if (args is { Length: > 0 })
                {
                    foreach (var item in args)
                    {
                        //first par always starts with -sp*
                        if (item is { } && item.StartsWith("-sp"))
                        {
                            // Replace removes every "-sp" in the argument, not only the leading
                            // one, before the split on commas.
                            var pars = item.Replace("-sp", string.Empty).Split(',').ToList();

                            //all parameters
                            foreach (var i in pars)
                            {
                                // The value is parsed against the product enum and stored as the
                                // member's name.
                                if (i.StartsWith("SageVersion:") && string.IsNullOrEmpty(ini.Read("SageProduct")))
                                    ini.Write("SageProduct", Enum.Parse(typeof(SmartApp.SageProduct), i.Replace("SageVersion:", string.Empty)).ToString());

                                if (i.StartsWith("SageCompanyID:") && string.IsNullOrEmpty(ini.Read("SageCompanyID")))
                                    ini.Write("SageCompanyID", i.Replace("SageCompanyID:", string.Empty));

                                if (i.StartsWith("MachineID:") && string.IsNullOrEmpty(ini.Read("MachineID")))
                                    ini.Write("MachineID", i.Replace("MachineID:", string.Empty));

                                if (i.StartsWith("ServiceName:") && string.IsNullOrEmpty(ini.Read("ServiceName")))
                                    ini.Write("ServiceName", i.Replace("ServiceName:", string.Empty));

                                if (i.StartsWith("LicenseKey:") && string.IsNullOrEmpty(ini.Read("LicenseKey")))
                                    ini.Write("LicenseKey", i.Replace("LicenseKey:", string.Empty));

                                // Only the key matters here: any value, even "false", sets the
                                // flag to open the form.
                                if (i.StartsWith("OpenSettingsForm:"))
                                    openSettingsForm = true;

                                if (i.StartsWith("OpenSmartLabelForm:"))
                                    openSmartLabelForm = true;

                                // Stores "true" whatever value follows the key.
                                if (i.StartsWith("SelfHostAPI:") && string.IsNullOrEmpty(ini.Read("SelfHostAPI")))
                                    ini.Write("SelfHostAPI", "true");

                                // A value that is not a valid bool leaves the flag as it was.
                                if (i.StartsWith("SilentMode:") && bool.TryParse(i.Replace("SilentMode:", string.Empty), out var sm))
                                    silentMode = sm;

                                if (i.StartsWith("ExitOnError:") && bool.TryParse(i.Replace("ExitOnError:", string.Empty), out var ext))
                                    exitOnError = ext;
                            }

                            // Saved once for each "-sp" argument, after all its pairs are handled.
                            config.Save();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Overload that starts every flag at false and drops the silent and exit-on-error results.
        /// </summary>
        public static void ReadCLISettings(string[] args, System.Configuration.Configuration config, out bool openSettingsForm, out bool openSmartLabelForm)
        {
            var settingsForm = false;
            var smartLabelForm = false;
            var silentMode = false;
            var exitOnError = false;
            ReadCLISettings(args, config, ref settingsForm, ref smartLabelForm, ref silentMode, ref exitOnError);
            openSettingsForm = settingsForm;
            openSmartLabelForm = smartLabelForm;
        }
    }
}
