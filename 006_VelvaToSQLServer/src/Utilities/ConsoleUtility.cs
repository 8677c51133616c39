/*
 * Applies command-line arguments to the application's configuration and reports which startup
 * forms were requested. Each argument starting with "SettingsApp=" is split on commas into
 * commands. Setting commands overwrite entries in the passed Configuration's appSettings, which is
 * saved after each such argument, while flag commands feed the two out parameters.
 */
using System;
using System.Configuration;
using System.Linq;

namespace VelvaTo.SQLServer.Utilities
{
    public class ConsoleUtility
    {
        /// <summary>
        /// Reads the command-line console settings
        /// </summary>
        /// <param name="args">a list of applicaiton arguments</param>
        /// <param name="config">Configuration application object</param>
        /// <param name="openSettingsForm">if true, the configuration settings form must be open with the application</param>
        /// <param name="openSmartLabelForm">if true, the smart-label designer must be open with the application</param>
        public static void ReadCLISettings(string[] args, Configuration config, out bool openSettingsForm, out bool openSmartLabelForm)
        {
            // Locals are used because the lambda below cannot capture out parameters. They are
            // copied out after the try, so both outputs are assigned even when an exception is
            // swallowed.
            bool tempOpenSettingsForm = false;
            bool tempOpenSmartLabelForm = false;

            try
            {
                if (args?.Length > 0)
                {
                    foreach (var arg in args)
                    {
                        if (arg != null)
                        {
                            // Replace removes every occurrence of the prefix, so
                            // "SettingsApp=EFUserName=admin,OpenDesigner=1" yields the commands
                            // "EFUserName=admin" and "OpenDesigner=1".
                            if (arg.StartsWith("SettingsApp="))
                            {
                                (arg.Replace("SettingsApp=", string.Empty)).Split(',').ToList().ForEach(argCommand =>
                                {
                                    if (argCommand.StartsWith("SageProduct="))
                                    {
                                        // Removing first means the key holds only the newly parsed
                                        // value. Enum.Parse throws on an unknown name, which exits
                                        // all processing through the empty catch and skips
                                        // config.Save for this argument and any later commands.
                                        config.AppSettings.Settings.Remove("SageProduct");
                                        config.AppSettings.Settings.Add("SageProduct", Enum.Parse(typeof(SmartApp.SageProduct), argCommand.Replace("SageProduct=", string.Empty)).ToString());
                                    }

                                    if (argCommand.StartsWith("EFUserName="))
                                    {
                                        config.AppSettings.Settings.Remove("EFUserName");
                                        config.AppSettings.Settings.Add("EFUserName", argCommand.Replace("EFUserName=", string.Empty));
                                    }

                                    if (argCommand.StartsWith("HelpURL="))
                                    {
                                        config.AppSettings.Settings.Remove("HelpURL");
                                        config.AppSettings.Settings.Add("HelpURL", argCommand.Replace("HelpURL=", string.Empty));
                                    }

                                    // Only the prefix is tested, so "OpenSettingsForm=false" still
                                    // sets the flag.
                                    if (argCommand.StartsWith("OpenSettingsForm="))
                                    {
                                        tempOpenSettingsForm = true;
                                    }

                                    if (argCommand.StartsWith("OpenDesigner="))
                                    {
                                        tempOpenSmartLabelForm = true;
                                    }

                                    if (argCommand.StartsWith("EFPassword="))
                                    {
                                        config.AppSettings.Settings.Remove("EFPassword");
                                        config.AppSettings.Settings.Add("EFPassword", "ENTERPASSWORDHERE");
                                    }
                                });

                                // Saving happens once per "SettingsApp=" argument, after all of
                                // its commands are applied.
                                config.Save();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // If a failure occurred, flags set before it are still reported.
            openSettingsForm = tempOpenSettingsForm;
            openSmartLabelForm = tempOpenSmartLabelForm;
        }
    }
}
