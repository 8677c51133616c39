/*
 * Persists the layout of a form's grid views as one indented JSON text file and applies it again
 * later. Save serializes a DataGridViewSettings object to disk. Load looks for that file and hands
 * its text to SetDataGridViewSDSettings; when the file is absent, it falls back to each grid's own
 * default configuration. Grids are matched to stored entries by Name. Each public method catches
 * every exception and reports through a Tuple: the first item is the success flag, the second is
 * either an empty string or a text with the error, the inner error and the stack trace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelvaTo.SQLServer.Models;
using VelvaTo.SQLServer.Views.Component;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace VelvaTo.SQLServer.Controllers
{
    /// <summary>
    /// Holds only static helpers; the one piece of shared state is the default folder, used
    /// whenever a caller passes an empty location.
    /// </summary>
    public class DataGridViewSDController
    {
        #region Constants
        /// <summary>
        /// Base file name used when no name is given; with the extension below, the default file is
        /// "dataGridViewSD.txt".
        /// </summary>
        private const string DataGridViewSDTemplateName = "dataGridViewSD";
        private const string DataGridViewSDExtension = "txt";
        private const string DataGridViewSDLogTemplateName = "dataGridViewSDLog";

        #endregion

        /// <summary>
        /// Folder of the running assembly, resolved once when the class is first used.
        /// </summary>
        private static string _defaultFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        private static string DefaultFolder
        {
            get => _defaultFolder;
            set => _defaultFolder = value;
        }

        /// <summary>
        /// Save single datagrid settings in file.
        /// </summary>
        /// <param name="dataGridViewSettings">Datagrid view settings.</param>
        /// <param name="settingsFileLocation">(Optional)File location.</param>
        /// <param name="settingsFileName">(Optional)File name.</param>
        public static Tuple<bool, string> SaveDataGridViewSDSettings(DataGridViewSettings dataGridViewSettings, string settingsFileLocation = "", string settingsFileName = DataGridViewSDTemplateName)
        {
            var result = true;
            var message = string.Empty;
            try
            {
                // Null and "" both fall back to the assembly folder, so with the defaults the
                // target is that folder plus "dataGridViewSD.txt".
                settingsFileLocation = string.IsNullOrEmpty(settingsFileLocation)
                    ? DefaultFolder
                    : settingsFileLocation;

                // The whole settings object is written, including the per-grid entry list that
                // SetDataGridViewSDSettings later reads back.
                var jsonData = JsonConvert.SerializeObject(dataGridViewSettings, Formatting.Indented);
                var workstationID = dataGridViewSettings.WorkstationID;
                // The extension is fixed to "txt" and the caller supplies only the base name, so
                // passing "custom" yields "custom.txt".
                var fullFilePath = Path.Combine(settingsFileLocation, $"{settingsFileName}.{DataGridViewSDExtension}");

                // Creating the folder first means a custom location that does not exist yet does
                // not make the write fail.
                if (!Directory.Exists(settingsFileLocation))
                {
                    Directory.CreateDirectory(settingsFileLocation);
                }

                // A StreamWriter opened on a path replaces any earlier file rather than appending
                // to it, so each save leaves exactly one JSON document.
                using (var sw = new StreamWriter(fullFilePath))
                {
                    sw.Write(jsonData);
                }
            }
            catch (Exception e)
            {
                // The failure is returned instead of thrown; the caller sees false together with
                // this text.
                message =
                    $@"Error encountered during file saving. {
                            Environment.NewLine
                        }{
                            e.Message
                        }{
                            Environment.NewLine
                        }{
                            (e.InnerException != null ? e.InnerException.Message : string.Empty)
                        }{
                            Environment.NewLine
                        }{
                            e.StackTrace
                        }{
                            Environment.NewLine
                        }";

                result = false;
            }

            return Tuple.Create(result, message);
        }

        /// <summary>
        /// Initialize and save single datagrid settings from file.
        /// Can use custom file name for custom loading of settings.
        /// </summary>
        /// <param name="workstationID">Workstation ID.</param>
        /// <param name="dataGridViewSDs">Datagrid view settings.</param>
        /// <param name="settingsFileLocation">(Optional)File location.</param>
        /// <param name="settingsFileName">(Optional)File name.</param>
        public static Tuple<bool, string> LoadDataGridViewSDSettings(short workstationID, List<DataGridView> dataGridViewSDs, string settingsFileLocation = "", string settingsFileName = DataGridViewSDTemplateName)
        {
            var result = true;
            var message = string.Empty;

            try
            {
                settingsFileLocation = string.IsNullOrEmpty(settingsFileLocation)
                    ? DefaultFolder
                    : settingsFileLocation;

                var fullFilePath = Path.Combine(settingsFileLocation, $"{settingsFileName}.{DataGridViewSDExtension}");

                // A missing file does not go through the catch: defaults are applied and false is
                // returned with a message that names the path.
                if (File.Exists(fullFilePath))
                {
                    // The success flag and message from applying the file's text become this
                    // method's result unchanged.
                    var resultSettingsList = SetDataGridViewSDSettings(dataGridViewSDs, File.ReadAllText(fullFilePath));
                    result = resultSettingsList.Item1;
                    message = resultSettingsList.Item2;
                }
                else
                {
                    // Apply default settings.
                    dataGridViewSDs?.ForEach(dgv =>
                    {
                        // Looks the grid up by its own name within the same list; only grids that
                        // carry a default configuration are touched.
                        var dataGridView = dataGridViewSDs.FirstOrDefault(d => d.Name == dgv.Name);

                        if (dataGridView != null && dgv.DefaultDataGridViewConfiguration != null)
                        {
                            // The second argument is true on this default path and false where
                            // stored settings are applied in SetDataGridViewSDSettings.
                            dataGridView.SetDataGridViewSettings(dgv.DefaultDataGridViewConfiguration, true);
                        }
                    });

                    message = $@"[DGSD::LoadDGSDSettings] Datagrid view settings file {fullFilePath}";

                    result = false;
                }
            }
            catch (Exception e)
            {
               message =
                    $@"Error encountered during file saving. {
                            Environment.NewLine
                        }{
                            e.Message
                        }{
                            Environment.NewLine
                        }{
                            (e.InnerException != null ? e.InnerException.Message : string.Empty)
                        }{
                            Environment.NewLine
                        }{
                            e.StackTrace
                        }{
                            Environment.NewLine
                        }";

                result = false;

            }

            return Tuple.Create(result, message);
        }
        /// <summary>
        /// Set Datagrid view settings from JSON datagrid settings file.
        /// </summary>
        /// <param name="dataGridViewSDs">List of datagrid views.</param>
        /// <param name="dataGridViewSettingsJSON">Datagrid settings.</param>  
        public static Tuple<bool, string> SetDataGridViewSDSettings(List<DataGridView> dataGridViewSDs, string dataGridViewSettingsJSON)
        {
            var result = true;
            var message = string.Empty;
            try
            {
                // Empty text deserializes to null, which skips the loop and still returns true;
                // malformed JSON throws and is reported as false.
                var dataGridViewSettings = JsonConvert.DeserializeObject<DataGridViewSettings>(dataGridViewSettingsJSON);

                dataGridViewSettings?.DataGridViewSettingsLists.ForEach(dgvSD =>
                {
                    // The first grid whose Name equals the stored name wins. Stored entries with
                    // no matching grid are ignored, and grids with no stored entry keep their
                    // current layout.
                    var dgv = dataGridViewSDs.FirstOrDefault(d => d.Name == dgvSD.Name);

                    dgv?.SetDataGridViewSettings(dgvSD.DataGridViewConfiguration, false);
                });
            }
            catch (Exception e)
            {
                message =
                    $@"An error will be encountered during settings initialization.{
                            Environment.NewLine
                        }{
                            e.Message
                        }{
                            Environment.NewLine
                        }{
                            (e.InnerException != null ? e.InnerException.Message : string.Empty)
                        }{
                            Environment.NewLine
                        }{
                            e.StackTrace
                        }{
                            Environment.NewLine
                        }";

                result = false;
            }
            return Tuple.Create(result, message);
        }
    }
}
