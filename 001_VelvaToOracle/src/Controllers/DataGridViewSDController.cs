using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using VelvaTo.Oracle.Views.Component;
using VelvaTo.Oracle.Models;
using DataGridViewSettings = VelvaTo.SQLServer.Models.DataGridViewSettings;

namespace VelvaTo.Oracle.Controllers
{
	//public class for the dataGridViewSD settings controller
	public class DataGridViewSDController
	{
		//constants
		const string dataGridViewSDName = "dataGridViewSD";
		const string txt = "txt";
        const string dataGridViewSDLogName = "dataGridViewSDLog"; // dataGridView log name

        //default settings folder
        private static string defaultFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		/// <summary>
		/// Static, so a change here affects every later save and load that passes a blank location,
		/// across all callers in the process.
		/// </summary>
		private static string DefaultFolder
		{
			get
			{
				return defaultFolder;
			}
			set
			{
				defaultFolder = value;
			}
		}

        /// <summary>
        /// Never throws: any failure is caught and returned as (false, message); success is (true,
        /// empty string). The file is "&lt;settingsFileName&gt;.txt", e.g. "dataGridViewSD.txt"
        /// under the assembly folder when no location is given.
        /// </summary>
        public static Tuple<bool, string> SaveDataGridViewSDSettings(DataGridViewSettings dataGridViewSettings, string settingsFileLocation = "", string settingsFileName = dataGridViewSDName)
		{
			bool fn_return_value = true;
			string errorMessage = string.Empty;

			//try to save the settings
			try
			{
				//if the settings file location is blank it will default to the executing directory
				if(string.IsNullOrEmpty(settingsFileLocation))
				{
					settingsFileLocation = DefaultFolder;
				}

				//serialize the config and save to file
				string json = JsonConvert.SerializeObject(dataGridViewSettings, Formatting.Indented);

				//get the workstation id
				DataGridViewSettings DS = dataGridViewSettings;
				// wsid is read but not used in the file name, so every workstation sharing the
				// folder writes the same file.
				short wsid = DS.WorkstationID;

				//create the file path and name
				string settingsFilePath = Path.Combine(settingsFileLocation, settingsFileName + "." + txt);

				//first check to make sure the folder exists, if not create it
				if(!Directory.Exists(settingsFileLocation))
				{
					DirectoryInfo di = Directory.CreateDirectory(settingsFileLocation);
				}

				//write the file
				using(StreamWriter sw = new StreamWriter(settingsFilePath))
				{
					sw.Write(json);
				}
			}
			catch(Exception ex)
			{
				errorMessage = "Error while trying to save the DataGridView settings file. Error Message: " + ex.Message + "; Inner Exception: " 
					+ (ex.InnerException != null ? ex.InnerException.Message : string.Empty) +  "; Stack Trace: " + ex.StackTrace + ".";
				fn_return_value = false;
			}

			return Tuple.Create(fn_return_value, errorMessage);
		}

        /// <summary>
        /// Returns false both on error and when no file exists, so false alone does not mean
        /// failure; the message tells which case applies.
        /// </summary>
        public static Tuple<bool, string> LoadDataGridViewSDSettings(short workstationID, List<DataGridView> dataGridViewSDs, string settingsFileLocation = "", string settingsFileName = dataGridViewSDName)
		{
			bool fn_return_value = true;
			string errorMessage = string.Empty;

			//deserialize the settings file
			try
			{
				//if the settings file location is blank it will default to the executing directory
				if(string.IsNullOrEmpty(settingsFileLocation))
				{
					settingsFileLocation = DefaultFolder;
				}

				//create the file path and name
				string settingsFilePath = Path.Combine(settingsFileLocation, settingsFileName + "." + txt);

				//if file exists, load the settings
				if(File.Exists(settingsFilePath))
				{
					//read the file and set the config
					string dataGridViewSettingsJSON = File.ReadAllText(settingsFilePath);
					// The result of applying the JSON is passed straight through, so a parse error
					// inside it surfaces here as (false, message).
					var tuple = SetDataGridViewSDSettings(dataGridViewSDs, dataGridViewSettingsJSON);
					fn_return_value = tuple.Item1;
					errorMessage = tuple.Item2;
				}
				else
				{
					//if no file
					dataGridViewSDs?.ForEach(dataGridViewSD =>
					{
						//if the default configuration is set
						var dataGridViewSDToSet = dataGridViewSDs.FirstOrDefault(c => c.Name == dataGridViewSD.Name);
						// Grids without a DefaultDataGridViewConfiguration are left untouched when
						// there is no file.
						if(dataGridViewSDToSet != null && dataGridViewSD.DefaultDataGridViewConfiguration != null)
						{
							// Defaults are applied with the management checkboxes disabled, unlike
							// a loaded file which passes false.
							dataGridViewSDToSet.SetDataGridViewSettings(dataGridViewSD.DefaultDataGridViewConfiguration, disableManagementCheckboxes: true);
						}
					});

					errorMessage = "Unable to find DataGridView settings. Default settings are being used." + Environment.NewLine + "File Path: " + settingsFilePath;
					fn_return_value = false;
				}
			}
			catch(Exception ex)
			{
				errorMessage = "Error while trying to load the DataGridView settings file. Error Message: " + ex.Message + "; Inner Exception: " 
					+ (ex.InnerException != null ? ex.InnerException.Message : string.Empty)+ "; Stack Trace: " + ex.StackTrace + ".";
				fn_return_value = false;
			}

			return Tuple.Create(fn_return_value, errorMessage);
		}

		/// <summary>
		/// A JSON "null" deserializes to null and leaves the grids unchanged while still returning
		/// true. Entries whose Name matches no grid are ignored; grids with no entry keep their
		/// current layout.
		/// </summary>
		public static Tuple<bool, string> SetDataGridViewSDSettings(List<DataGridView> dataGridViewSDs, string dataGridViewSettingsJSON)
		{
			bool fn_return_value = true;
			string errorMessage = string.Empty;

			//try to set the config
			try
			{
				//deserialize the settings
				DataGridViewSettings dataGridViewSettings = JsonConvert.DeserializeObject<DataGridViewSettings>(dataGridViewSettingsJSON);

				//check that they aren't null
				if(dataGridViewSettings != null)
				{

					//for each list in dataGridViewSettings list, set the settings for the dataGridView								
					dataGridViewSettings.DataGridViewSettingsLists.ForEach(list =>
					{
						// Matching is by control Name; with duplicate names only the first grid
						// gets the settings.
						var dataGridView = dataGridViewSDs.FirstOrDefault(dgv => dgv.Name == list.Name);
						if(dataGridView != null)
						{
							dataGridView.SetDataGridViewSettings(list.DataGridViewConfiguration, disableManagementCheckboxes: false);
						}
					});
				}
			}
			catch(Exception ex)
			{
				errorMessage = "Error while trying to set the DataGridView properties. Error Message: " + ex.Message + "; Inner Exception: " 
					+ (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + "; Stack Trace: " + ex.StackTrace + ".";
				fn_return_value = false;
			}

			return Tuple.Create(fn_return_value, errorMessage);
		}
	}
}
