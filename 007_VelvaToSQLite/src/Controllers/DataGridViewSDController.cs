/*
 * Saves grid layout settings as an indented JSON text file and applies such settings back onto a
 * list of grid controls, matching them by Name. Save serializes one DataGridViewSettings object to
 * "<folder>/<name>.txt". Load reads that file and passes its text to SetDataGridViewSDSettings,
 * which deserializes it and hands each entry's configuration to the grid with the same Name. When
 * the file is absent, Load applies each grid's own default configuration instead. All three static
 * methods catch exceptions and report the outcome as a (success, message) tuple rather than
 * throwing.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Reflection;
using VelvaTo.SQLite.Models;
using System.Collections.Generic;
using VelvaTo.SQLite.Views.Component;
using System.Linq;
using DataGridView = VelvaTo.SQLServer.Views.Component.DataGridView;
using DataGridViewSettings = VelvaTo.SQLServer.Models.DataGridViewSettings;

namespace VelvaTo.SQLite.Controllers
{
    public class DataGridViewSDController
    {
        public DataGridViewSDController() { }

        const string DataGridViewSDSettingsFileName = "dataGridViewSD";
        const string TxtExtension = "txt";
        const string DataGridViewSDLogFileName = "dataGridViewSDLog";
        /// <summary>
        /// Folder holding the executing assembly, used whenever a caller passes a null or empty
        /// location.
        /// </summary>
        static string DefaultFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// With the default arguments the target is "&lt;assembly folder&gt;/dataGridViewSD.txt",
        /// and an existing file there is overwritten.
        /// </summary>
        public static Tuple<bool, string> SaveDataGridViewSDSettings(DataGridViewSettings dataGridViewSettings, string settingsFileLocation = "",
            string settingsFileName = DataGridViewSDSettingsFileName)
        {
            bool isSucceeded = true;
            string messageResult = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(settingsFileLocation)) settingsFileLocation = DefaultFolder;

                string serializedDataGridViewSettings = JsonConvert.SerializeObject(dataGridViewSettings, Formatting.Indented);

                short wsid = dataGridViewSettings.WorkstationID;

                string fileLocationName = Path.Combine(settingsFileLocation, $"{settingsFileName}.{TxtExtension}");

                // The directory is created first because StreamWriter cannot open a file in a
                // folder that does not exist.
                if (!Directory.Exists(settingsFileLocation))
                {
                    DirectoryInfo di = Directory.CreateDirectory(settingsFileLocation);
                }

                using (StreamWriter streamWriter = new StreamWriter(fileLocationName))
                {
                    streamWriter.Write(serializedDataGridViewSettings);
                }
            }
            catch (Exception ex)
            {
                // Item2 stays empty on success; on failure it holds the method name, the exception
                // message, any inner exception message and the stack trace.
                messageResult = $"{nameof(DataGridViewSDController)}.{nameof(SaveDataGridViewSDSettings)}.:Message:{ex.Message}; IExMessage: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}; Trace:{ex.StackTrace};";
                isSucceeded = false;
            }

            return Tuple.Create(isSucceeded, messageResult);
        }


        /// <summary>
        /// Returns the result of SetDataGridViewSDSettings when the file exists, otherwise false
        /// with a "File does not exist" message.
        /// </summary>
        public static Tuple<bool, string> LoadDataGridViewSDSettings(short workstationID, List<DataGridView> dataGridViewSDs,
            string settingsFileLocation = "", string settingsFileName = DataGridViewSDSettingsFileName)
        {
            bool isSucceeded = true;
            string messageResult = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(settingsFileLocation)) settingsFileLocation = DefaultFolder;

                string fileLocationName = Path.Combine(settingsFileLocation, $"{settingsFileName}.{TxtExtension}");

                if (File.Exists(fileLocationName))
                {
                    var res = SetDataGridViewSDSettings(dataGridViewSDs, File.ReadAllText(fileLocationName));
                    isSucceeded = res.Item1;
                    messageResult = res.Item2;
                }
                else
                {
                    // Each grid is looked up again by its own Name, so it normally receives its
                    // own default with true as the second argument. If Names repeat, the first
                    // grid with that Name receives every duplicate's default.
                    dataGridViewSDs?.ForEach(x =>
                    {
                        var dataGridViewSD = dataGridViewSDs.FirstOrDefault(c => c.Name == x.Name);
                        if (dataGridViewSD != null)
                        {
                            if (x.DefaultDataGridViewConfiguration != null) dataGridViewSD.SetDataGridViewSettings(x.DefaultDataGridViewConfiguration, true);
                        }
                    }
                    );

                    // A missing file is reported as failure even though the defaults have already
                    // been applied.
                    messageResult = $"File does not exist: {fileLocationName}";
                    isSucceeded = false;
                }
            }
            catch (Exception ex)
            {
                messageResult = $"{nameof(DataGridViewSDController)}.{nameof(LoadDataGridViewSDSettings)}.:Message:{ex.Message}; IExMessage: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}; Trace:{ex.StackTrace};";
                isSucceeded = false;
            }

            return Tuple.Create(isSucceeded, messageResult);
        }


        public static Tuple<bool, string> SetDataGridViewSDSettings(List<DataGridView> dataGridViewSDs, string dataGridViewSettingsJSON)
        {
            bool isSucceeded = true;
            string messageResult = string.Empty;

            try
            {
                DataGridViewSettings dataGridViewSettings = JsonConvert.DeserializeObject<DataGridViewSettings>(dataGridViewSettingsJSON);
                // JSON that deserializes to null counts as success and changes no grid.
                if (dataGridViewSettings == null) return Tuple.Create(isSucceeded, messageResult);
                // Entries whose Name matches no grid are skipped. Saved configurations are applied
                // with false as the second argument, unlike defaults. A null settings list throws
                // here and is returned as a failure.
                dataGridViewSettings.DataGridViewSettingsLists.ForEach(x =>
                    {
                        var dataGridViewSD = dataGridViewSDs.FirstOrDefault(c => c.Name == x.Name);
                        if (dataGridViewSD != null)
                            dataGridViewSD.SetDataGridViewSettings(x.DataGridViewConfiguration, false);
                    }
                    );
            }
            catch (Exception ex)
            {
                messageResult = $"{nameof(DataGridViewSDController)}.{nameof(SetDataGridViewSDSettings)}.:Message:{ex.Message}; IExMessage: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}; Trace:{ex.StackTrace};";
                isSucceeded = false;
            }

            return Tuple.Create(isSucceeded, messageResult);
        }
    }
}
