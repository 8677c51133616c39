/*
 * A fixed dialog where the user picks the SQLite database file, names the Windows service and
 * edits its dependency list, starting from the app's current values. Saving runs the config
 * controller's verification on the chosen path. Only an OK status writes the local config with the
 * service name and dependencies, replaces the app's parameters and closes the dialog with OK.
 * Message boxes appear only when the licence settings mark the app as EXE; otherwise a failed
 * check leaves the dialog open without a word.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using VelvaTo.Core.Localization;
using VelvaTo.SQLite.Controllers;
using VelvaTo.SQLite.Interfaces;
using VelvaTo.SQLite.Models;
using VelvaTo.SQLite.Utilities;
using LicenseUtility = VelvaTo.SQLServer.Utilities.LicenseUtility;

namespace VelvaTo.SQLite.Views
{
    /// <summary>
    /// Asks for the SQLite database file and the Windows service settings; they are saved to the
    /// ini only once the database verifies.
    /// </summary>
    public class ConfigView : Form
    {
        private readonly ISmartApp _smartApp;
        private readonly TextBox txtPathToDatabase = new TextBox { Left = 130, Top = 12, Width = 300 };
        private readonly Button btnBrowse = new Button { Text = "...", Left = 436, Top = 11, Width = 36 };
        private readonly TextBox txtServiceName = new TextBox { Left = 130, Top = 42, Width = 342 };
        private readonly TextBox txtDependency = new TextBox { Left = 130, Top = 72, Width = 258 };
        private readonly Button btnAdd = new Button { Text = "+", Left = 394, Top = 71, Width = 36 };
        private readonly Button btnRemove = new Button { Text = "-", Left = 436, Top = 71, Width = 36 };
        /// <summary>
        /// Several entries can be selected, so one click of the remove button can drop them all.
        /// </summary>
        private readonly ListBox lsbDependencyServices = new ListBox { Left = 130, Top = 102, Width = 342, Height = 80, SelectionMode = SelectionMode.MultiExtended };
        private readonly Button btnSave = new Button { Left = 372, Top = 192, Width = 100 };

        public ConfigView(ISmartApp smartApp)
        {
            _smartApp = smartApp;
            new FormUtility(_smartApp).Init(this);

            Text = $"{_smartApp._appName} - {Global.InfoConfig}";
            ClientSize = new System.Drawing.Size(484, 226);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            btnSave.Text = Global.InfoVerify;
            Controls.AddRange(new Control[]
            {
                new Label { Text = "SQLite database", Left = 12, Top = 15, Width = 115 }, txtPathToDatabase, btnBrowse,
                new Label { Text = "Service name", Left = 12, Top = 45, Width = 115 }, txtServiceName,
                new Label { Text = "Dependencies", Left = 12, Top = 75, Width = 115 }, txtDependency, btnAdd, btnRemove, lsbDependencyServices, btnSave
            });

            // Parameters is an object; when it is not a ConfigParameters, the cast gives null and
            // the path box stays empty.
            txtPathToDatabase.Text = (_smartApp.Parameters as ConfigParameters)?.PathToDatabase;
            txtServiceName.Text = _smartApp._serviceName;
            // A null dependency list simply leaves the list box empty.
            _smartApp._serviceDependencies?.ForEach(d => lsbDependencyServices.Items.Add(d));

            btnBrowse.Click += BtnBrowse_Click;
            // Entries are trimmed, blanks are ignored, and an exact duplicate is skipped, with
            // case counting. Example: " svc " is added as "svc", a second "svc" is ignored, and
            // "SVC" is added.
            btnAdd.Click += (sender, e) => { var name = txtDependency.Text.Trim(); if (name.Length > 0 && !lsbDependencyServices.Items.Contains(name)) lsbDependencyServices.Items.Add(name); };
            // Removing always takes the first selected item, because each removal changes
            // SelectedItems; a foreach over that collection would break when it changes.
            btnRemove.Click += (sender, e) => { while (lsbDependencyServices.SelectedItems.Count > 0) lsbDependencyServices.Items.Remove(lsbDependencyServices.SelectedItems[0]); };
            btnSave.Click += BtnSave_Click;
        }

        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            // The dialog opens on the current path, so re-browsing starts where the user left off.
            using (var dialog = new OpenFileDialog { Filter = "SQLite database (*.db;*.sqlite;*.sqlite3)|*.db;*.sqlite;*.sqlite3|All files (*.*)|*.*", FileName = txtPathToDatabase.Text })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    txtPathToDatabase.Text = dialog.FileName;
            }
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // Only the path comes from this form; DatabaseType keeps its SQLite default.
            var configParameters = new ConfigParameters { PathToDatabase = txtPathToDatabase.Text };
            var response = new ConfigController(_smartApp).Verify(configParameters);
            // First throws when no licence settings entry has this app name, and the name is
            // compared with case here.
            var exe = LicenseUtility.LicenseSettings.First(c => c.AppName == _smartApp._appName).EXE;

            if (response.Status == HttpStatusCode.OK)
            {
                // Cast to string holds because only strings are ever added to the list box.
                ConfigController.SetLocalConfig(configParameters, txtServiceName.Text, lsbDependencyServices.Items.Cast<string>().ToList());
                _smartApp.Parameters = configParameters;
                if (exe) MessageBox.Show(Global.InfoConfigSaveWithSucess, _smartApp._appName);
                DialogResult = DialogResult.OK;
            }
            else if (exe)
            {
                // The controller's Data is shown under the error text so the user sees why the
                // database was refused.
                MessageBox.Show($"{Global.ErrorConfigInvalid}:{Environment.NewLine}{response.Data}", _smartApp._appName);
            }
        }
    }
}
