using System;
using System.Net;
using System.Windows.Forms;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Utilities;
using VelvaTo.DataProvider.Interfaces;
using VelvaTo.SQLite;
using VelvaTo.SQLite.Controllers;
using VelvaTo.SQLite.Models;
using static VelvaTo.Core.Enums.Enums;

namespace VelvaTo.DataProvider.Forms.UserControls
{
    /// <summary>
    /// Settings of the SQLite provider: the path of the database file.
    /// </summary>
    public partial class ConfigSQLite : UserControl, IConfig
    {
        public ConfigSQLite()
        {
            InitializeComponent();
        }

        public void LoadInfo()
        {
            TxtPathToDatabase.Text = IniFileController.GetInstance().Read("PathToDatabase");
        }

        public object GetParameters()
        {
            return new ConfigParameters { DatabaseType = DatabaseTypeUniversal.SQLite, PathToDatabase = TxtPathToDatabase.Text };
        }

        public SmartResponse Verify(string appName, object parameters)
        {
            return VerifyCore(appName, (ConfigParameters)parameters);
        }

        /// <summary>
        /// Verifies the settings with the provider's engine. On success they are stored, under the
        /// provider's keys and the keys the start reads, and Data holds the app; otherwise the
        /// engine's status comes back with its text in Message.
        /// </summary>
        public static SmartResponse VerifyCore(string appName, ConfigParameters parameters)
        {
            var smartApp = new SmartApp { _appName = appName, Parameters = parameters };
            smartApp.Engine = new Engine(smartApp);
            var response = smartApp.Engine.Initialize(parameters);
            if (response.Status != HttpStatusCode.OK)
            {
                return new SmartResponse { Status = response.Status, Message = response.Data as string };
            }

            ConfigController.SetLocalConfig(parameters);
            var iniFileController = IniFileController.GetInstance();
            iniFileController.Write("DatabaseType", parameters.DatabaseType.ToString());
            iniFileController.Write("PathToDatabase", parameters.PathToDatabase);
            return new SmartResponse { Status = HttpStatusCode.OK, Message = response.Data as string, Data = smartApp };
        }

        private void ButtonBrowse_Click(object sender, EventArgs e)
        {
            using (var openFileDialog = new OpenFileDialog { Filter = "SQLite (*.db;*.sqlite;*.sqlite3)|*.db;*.sqlite;*.sqlite3|*.*|*.*", FileName = TxtPathToDatabase.Text })
            {
                if (openFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    TxtPathToDatabase.Text = openFileDialog.FileName;
                }
            }
        }
    }
}
