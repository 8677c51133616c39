/*
 * Shows and checks SQL Server connection settings. LoadInfo fills the fields from the ini, and
 * GetParameters turns them back into ConfigParameters. Verify hands those to VerifyCore, which
 * tries them on a new engine before anything is saved. The Windows-authentication box switches the
 * login fields on and off, also when LoadInfo sets it.
 */
using System;
using System.Net;
using System.Windows.Forms;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Utilities;
using VelvaTo.DataProvider.Interfaces;
using VelvaTo.SQLServer;
using VelvaTo.SQLServer.Controllers;
using VelvaTo.SQLServer.Models;
using static VelvaTo.Core.Enums.Enums;

namespace VelvaTo.DataProvider.Forms.UserControls
{
    /// <summary>
    /// Settings of the SQL Server provider: server, database and the login.
    /// </summary>
    public partial class ConfigSQLServer : UserControl, IConfig
    {
        public ConfigSQLServer()
        {
            InitializeComponent();
        }

        public void LoadInfo()
        {
            var iniFileController = IniFileController.GetInstance();
            TxtServer.Text = iniFileController.Read("Server");
            TxtDatabase.Text = iniFileController.Read("Database");
            // A missing or unreadable value leaves useWindowsAuth false; bool.TryParse ignores
            // case, so both "True" and "true" check the box.
            bool.TryParse(iniFileController.Read("UseWindowsAuth"), out bool useWindowsAuth);
            // Changing Checked raises CheckedChanged, so loading a stored true disables the login
            // fields at once.
            ChkUseWindowsAuth.Checked = useWindowsAuth;
            TxtUsername.Text = iniFileController.Read("Username");
            TxtPassword.Text = iniFileController.Read("Password");
        }

        public object GetParameters()
        {
            return new ConfigParameters
            {
                DatabaseType = DatabaseTypeUniversal.SQLServer,
                Server = TxtServer.Text,
                Database = TxtDatabase.Text,
                UseWindowsAuth = ChkUseWindowsAuth.Checked,
                Username = TxtUsername.Text,
                Password = TxtPassword.Text
            };
        }

        public SmartResponse Verify(string appName, object parameters)
        {
            // Anything other than SQL Server ConfigParameters makes this cast throw.
            return VerifyCore(appName, (ConfigParameters)parameters);
        }

        /// <summary>
        /// Verifies the settings with the provider's engine. On success the provider stores them
        /// (its keys are the ones the start reads) and Data holds the app; otherwise the engine's
        /// status comes back with its text in Message.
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

            // Saving only after the engine answers OK keeps settings that failed to connect out of
            // the stored config.
            ConfigController.SetLocalConfig(parameters);
            return new SmartResponse { Status = HttpStatusCode.OK, Message = response.Data as string, Data = smartApp };
        }

        private void ChkUseWindowsAuth_CheckedChanged(object sender, EventArgs e)
        {
            // The boxes are only disabled, not cleared, so their text still goes into
            // GetParameters.
            TxtUsername.Enabled = TxtPassword.Enabled = !ChkUseWindowsAuth.Checked;
        }
    }
}
