/*
 * Shows a fixed-size dialog with the Oracle connection fields, the Windows service name and its
 * dependency list, filled from the app's current values. The button builds new ConfigParameters
 * from the fields and has ConfigController verify them. Only a response with status OK writes
 * them, with the service settings, to the local config, replaces the app's Parameters and sets
 * DialogResult to OK. A failed check changes nothing and shows the error only when the app's
 * licence entry marks it as an EXE.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using VelvaTo.Core.Localization;
using VelvaTo.Oracle.Controllers;
using VelvaTo.Oracle.Interfaces;
using VelvaTo.Oracle.Models;
using VelvaTo.Oracle.Utilities;
using LicenseUtility = VelvaTo.SQLServer.Utilities.LicenseUtility;

namespace VelvaTo.Oracle.Views
{
    /// <summary>
    /// Asks for the Oracle connection and the Windows service settings; they are saved to the ini
    /// only once the connection verifies.
    /// </summary>
    public class ConfigView : Form
    {
        private readonly ISmartApp _smartApp;
        private readonly TextBox txtHost = new TextBox { Left = 130, Top = 12, Width = 250 };
        private readonly NumericUpDown nudPort = new NumericUpDown { Left = 386, Top = 12, Width = 86, Minimum = 1, Maximum = 65535 };
        private readonly TextBox txtServiceName = new TextBox { Left = 130, Top = 42, Width = 342 };
        private readonly TextBox txtDataSource = new TextBox { Left = 130, Top = 72, Width = 342 };
        private readonly TextBox txtUsername = new TextBox { Left = 130, Top = 102, Width = 342 };
        private readonly TextBox txtPassword = new TextBox { Left = 130, Top = 132, Width = 342, UseSystemPasswordChar = true };
        private readonly TextBox txtSchema = new TextBox { Left = 130, Top = 162, Width = 342 };
        private readonly TextBox txtWindowsService = new TextBox { Left = 130, Top = 192, Width = 342 };
        private readonly TextBox txtDependency = new TextBox { Left = 130, Top = 222, Width = 258 };
        private readonly Button btnAdd = new Button { Text = "+", Left = 394, Top = 221, Width = 36 };
        private readonly Button btnRemove = new Button { Text = "-", Left = 436, Top = 221, Width = 36 };
        private readonly ListBox lsbDependencyServices = new ListBox { Left = 130, Top = 252, Width = 342, Height = 80, SelectionMode = SelectionMode.MultiExtended };
        private readonly Button btnSave = new Button { Left = 372, Top = 342, Width = 100 };

        public ConfigView(ISmartApp smartApp)
        {
            _smartApp = smartApp;
            new FormUtility(_smartApp).Init(this);

            Text = $"{_smartApp._appName} - {Global.InfoConfig}";
            ClientSize = new System.Drawing.Size(484, 376);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            btnSave.Text = Global.InfoVerify;
            Controls.AddRange(new Control[]
            {
                new Label { Text = "Host / port", Left = 12, Top = 15, Width = 115 }, txtHost, nudPort,
                new Label { Text = "Service name", Left = 12, Top = 45, Width = 115 }, txtServiceName,
                new Label { Text = "Data source", Left = 12, Top = 75, Width = 115 }, txtDataSource,
                new Label { Text = "Username", Left = 12, Top = 105, Width = 115 }, txtUsername,
                new Label { Text = "Password", Left = 12, Top = 135, Width = 115 }, txtPassword,
                new Label { Text = "Schema", Left = 12, Top = 165, Width = 115 }, txtSchema,
                new Label { Text = "Windows service", Left = 12, Top = 195, Width = 115 }, txtWindowsService,
                new Label { Text = "Dependencies", Left = 12, Top = 225, Width = 115 }, txtDependency, btnAdd, btnRemove, lsbDependencyServices, btnSave
            });

            // When Parameters is null or not an Oracle ConfigParameters, the fields start from the
            // defaults: port 1521 and empty text.
            var parameters = _smartApp.Parameters as ConfigParameters ?? new ConfigParameters();
            txtHost.Text = parameters.Host;
            // NumericUpDown throws ArgumentOutOfRangeException for a Value outside
            // Minimum..Maximum, so the stored port is clamped first: 0 becomes 1 and 70000 becomes
            // 65535.
            nudPort.Value = Math.Min(Math.Max(parameters.Port, 1), 65535);
            txtServiceName.Text = parameters.OracleServiceName;
            txtDataSource.Text = parameters.DataSource;
            txtUsername.Text = parameters.Username;
            txtPassword.Text = parameters.Password;
            txtSchema.Text = parameters.Schema;
            txtWindowsService.Text = _smartApp._serviceName;
            // A null dependency list leaves the box empty.
            _smartApp._serviceDependencies?.ForEach(d => lsbDependencyServices.Items.Add(d));

            // The name is trimmed, and blank or already listed names are ignored, so "  Spooler "
            // is added once as "Spooler"; the comparison is case-sensitive, so "spooler" would be
            // added as another entry.
            btnAdd.Click += (sender, e) => { var name = txtDependency.Text.Trim(); if (name.Length > 0 && !lsbDependencyServices.Items.Contains(name)) lsbDependencyServices.Items.Add(name); };
            // The first selected item is removed on each pass until none is selected, so the
            // selection is not changed while a loop is walking over it.
            btnRemove.Click += (sender, e) => { while (lsbDependencyServices.SelectedItems.Count > 0) lsbDependencyServices.Items.Remove(lsbDependencyServices.SelectedItems[0]); };
            btnSave.Click += BtnSave_Click;
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // Built from the fields alone; DatabaseType keeps its Oracle default.
            var configParameters = new ConfigParameters
            {
                Host = txtHost.Text,
                Port = (int)nudPort.Value,
                OracleServiceName = txtServiceName.Text,
                DataSource = txtDataSource.Text,
                Username = txtUsername.Text,
                Password = txtPassword.Text,
                Schema = txtSchema.Text
            };
            // Verification runs in the click handler on the UI thread, so the dialog does not
            // respond until it returns.
            var response = new ConfigController(_smartApp).Verify(configParameters);
            // First throws InvalidOperationException when the licence catalogue has no entry with
            // this app name, so the app must be listed there before anything is saved.
            var exe = LicenseUtility.LicenseSettings.First(c => c.AppName == _smartApp._appName).EXE;

            if (response.Status == HttpStatusCode.OK)
            {
                // The local config is written before the in-memory Parameters change, and only
                // after a successful check.
                ConfigController.SetLocalConfig(configParameters, txtWindowsService.Text, lsbDependencyServices.Items.Cast<string>().ToList());
                _smartApp.Parameters = configParameters;
                if (exe) MessageBox.Show(Global.InfoConfigSaveWithSucess, _smartApp._appName);
                // Setting DialogResult closes the form when it was shown with ShowDialog.
                DialogResult = DialogResult.OK;
            }
            else if (exe)
            {
                // The response's Data holds the reason, shown on the line after the error text.
                MessageBox.Show($"{Global.ErrorConfigInvalid}:{Environment.NewLine}{response.Data}", _smartApp._appName);
            }
        }
    }
}
