/*
 * A dialog where the user picks SQLite, SQL Server or Oracle with radio buttons. The matching
 * configuration control is shown and docked over the others, the form is resized and DatabaseType
 * is recorded. The Verify button asks that control to check its own parameters and shows the
 * returned message. On an OK status the returned object is kept in SmartApp and the dialog closes
 * with DialogResult.OK. Each provider switch clears SmartApp, so a stale result never outlives its
 * provider.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using static VelvaTo.Core.Enums.Enums;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Localization;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.DataProvider.Interfaces;

namespace VelvaTo.DataProvider.Forms
{
    public partial class Config : Form
    {
        /// <summary>
        /// Set only when a Verify click returns an OK status and cleared to null by every provider
        /// handler, so after an OK dialog result it belongs to the provider that is showing.
        /// </summary>
        public ISmartApp SmartApp { get; set; }
        /// <summary>
        /// These sizes are applied to the form itself when their provider is selected, so changing
        /// them changes the window size for that provider.
        /// </summary>
        public Size SizeSQLServer { get; set; } = new Size(504, 411);
        public Size SizeSQLLite { get; set; } = new Size(504, 264);
        public Size SizeOracle { get; set; } = new Size(504, 431);
        /// <summary>
        /// Set only by the parameterized constructor; Verify and the message box caption both read
        /// its AppName.
        /// </summary>
        private SmartAppInitParameters SmartAppInitParameters { get; set; }
        public DatabaseTypeUniversal DatabaseType { get; set; }

        public Config()
        {
            InitializeComponent();
            ButtonVerify.Text = Global.InfoVerify;
            // The designer sets RbSQLite.Checked before it attaches CheckedChanged, so no event
            // fires for the default choice; this call applies the SQLite control, size and
            // DatabaseType by hand.
            RbSQLite_CheckedChanged(null, null);
        }

        public Config(SmartAppInitParameters smartAppInitParameters) : this()
        {
            Text = smartAppInitParameters.AppName + " - " + Global.InfoConfig + " API";
            SmartAppInitParameters = smartAppInitParameters;
        }

        /// <summary>
        /// Maps a provider to its configuration control; any value other than the three handled
        /// ones gives null.
        /// </summary>
        private IConfig GetConfig(DatabaseTypeUniversal databaseType)
        {
            switch (databaseType)
            {
                case DatabaseTypeUniversal.SQLite:
                    return ConfigSQLite;
                case DatabaseTypeUniversal.SQLServer:
                    return ConfigSQLServer;
                case DatabaseTypeUniversal.Oracle:
                    return ConfigOracle;
                default:
                    return null;
            }
        }

        private SmartResponse Verify(DatabaseTypeUniversal databaseType)
        {
            // The same control builds the parameters from its current inputs and verifies them, so
            // whatever is typed in it at click time is what gets checked.
            var config = GetConfig(databaseType);
            return config.Verify(SmartAppInitParameters.AppName, config.GetParameters());
        }

        private void ButtonVerify_Click(object sender, EventArgs e)
        {
            var verifyResponse = Verify(DatabaseType);
            MessageBox.Show(verifyResponse.Message ?? "", SmartAppInitParameters.AppName);
            // Any status other than OK leaves the dialog open so the user can change the settings
            // and verify again.
            if (verifyResponse?.Status == HttpStatusCode.OK)
            {
                SmartApp = (ISmartApp)verifyResponse.Data;
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// A radio button change raises CheckedChanged on both the button losing the check and the
        /// one gaining it, so each handler either shows its control or hides it.
        /// </summary>
        private void RbSQLite_CheckedChanged(object sender, EventArgs e)
        {
            SmartApp = null;
            if (RbSQLite.Checked)
            {
                ConfigSQLite.LoadInfo();
                ConfigSQLite.Visible = true;
                // Docking to Fill and bringing the control to the front lets it cover the panel,
                // whatever its designer location and size.
                ConfigSQLite.Dock = System.Windows.Forms.DockStyle.Fill;
                ConfigSQLite.BringToFront();
                Size = SizeSQLLite;
                DatabaseType = DatabaseTypeUniversal.SQLite;
            }
            else ConfigSQLite.Visible = false;
        }

        private void RbSQLServer_CheckedChanged(object sender, EventArgs e)
        {
            SmartApp = null;
            if (RbSQLServer.Checked)
            {
                ConfigSQLServer.LoadInfo();
                ConfigSQLServer.Visible = true;
                ConfigSQLServer.Dock = System.Windows.Forms.DockStyle.Fill;
                ConfigSQLServer.BringToFront();
                Size = SizeSQLServer;
                DatabaseType = DatabaseTypeUniversal.SQLServer;
            }
            else ConfigSQLServer.Visible = false;
        }

        private void RbOracle_CheckedChanged(object sender, EventArgs e)
        {
            SmartApp = null;
            if (RbOracle.Checked)
            {
                ConfigOracle.LoadInfo();
                ConfigOracle.Visible = true;
                ConfigOracle.Dock = System.Windows.Forms.DockStyle.Fill;
                ConfigOracle.BringToFront();
                Size = SizeOracle;
                DatabaseType = DatabaseTypeUniversal.Oracle;

            }
            else ConfigOracle.Visible = false;
        }
    }
}
