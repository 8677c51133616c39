/*
 * A settings form for SQL Server connection values, the service name and the services it depends
 * on, pre-filled from the ISmartApp's parameters. The ISmartApp constructor chains to the
 * parameterless one so the designer controls exist, fills the fields, binds a combo box to the
 * installed Windows services and lists the saved dependencies. Services are added with Enter or
 * the Add button and removed with Delete or the Remove button. Save sends the entered values to
 * ConfigController.Verify and stores them, with the dependency names, only when the status is OK.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Windows.Forms;

using VelvaTo.Core.Localization;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLServer.Interfaces;
using VelvaTo.SQLServer.Models;
using VelvaTo.SQLServer.Utilities;

namespace VelvaTo.SQLServer.Views
{
    public partial class ConfigView : Form
    {
        /// <summary>
        /// Compared case-insensitively with each service name to preselect the first SQL
        /// Server-style service, so "MSSQLSERVER" would match.
        /// </summary>
        private const string MssqlServicePrefix = "MSSQL";
        private const string ServiceNameColumn = "ServiceName";
        private const string DisplayNameColumn = "DisplayName";

        /// <summary>
        /// Assigned only by the ISmartApp constructor; the save handler reads its app name and
        /// passes it to ConfigController.
        /// </summary>
        private ISmartApp _smartApp;

        public ConfigView()
        {
            InitializeComponent();

            // The save button first verifies the settings, so its caption comes from the verify
            // text rather than the designer's text.
            btnSave.Text = Global.InfoVerify;
        }
        public ConfigView(ISmartApp smartApp) : this()
        {
            _smartApp = smartApp;

            new FormUtility(_smartApp).Init(this);
            
            Text = $"{_smartApp._appName} - {Global.InfoConfig}";

            // The as-cast gives null when Parameters is missing or of another type; the ?. and ??
            // false then leave the text boxes empty and both check boxes unchecked.
            var configParameters = _smartApp.Parameters as ConfigParameters;

            txtServer.Text = configParameters?.Server;
            txtDatabase.Text = configParameters?.Database;
            txtUsername.Text = configParameters?.Username;
            txtPassword.Text = configParameters?.Password;
            chkUseWindowsAuth.Checked = configParameters?.UseWindowsAuth ?? false;
            chkAutoCreateDatabase.Checked = configParameters?.AutoCreateDatabase ?? false;

            txtServiceName.Text = _smartApp._serviceName;

            LoadServicesFromRegistry();
            LoadDependencyServices(_smartApp._serviceDependencies);
        }

        private void CmbDependencyServices_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Suppressing the key press keeps Enter from reaching the combo box, and the add
                // step below then runs as if the Add button were clicked.
                e.SuppressKeyPress = true;
                CmbDependencyServices_SelectionChangeCommitted(null, null);
            }
        }
        /// <summary>
        /// The trimmed text only has to be non-empty; the entry added comes from SelectedValue and
        /// SelectedItem, not from the typed text.
        /// </summary>
        private void CmbDependencyServices_SelectionChangeCommitted(object sender, EventArgs e)
        {
            string serviceName = cmbDependencyServices.Text?.Trim();

            if (!string.IsNullOrEmpty(serviceName))
            {
                if (!lsbDependencyServices.Items.Contains(serviceName))
                {
                    string selectedServiceName = cmbDependencyServices.SelectedValue?.ToString();
                    string displayName = (cmbDependencyServices.SelectedItem as DataRowView)?[nameof(ServiceController.DisplayName)]?.ToString();

                    if (!string.IsNullOrEmpty(selectedServiceName))
                    {
                        // Duplicates are detected by service name; the label is the table's
                        // combined "name - display" text, the same shape LoadDependencyServices
                        // builds.
                        if (!lsbDependencyServices.Items.Cast<ListItem>().Any(c => c.ServiceName == selectedServiceName))
                        {
                            lsbDependencyServices.Items.Add(new ListItem(selectedServiceName, displayName));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Binds the combo box to the GetServices table: the list shows the DisplayName column and
        /// SelectedValue yields the ServiceName column; DropDown style with list autocomplete lets
        /// the user type to find a service.
        /// </summary>
        private void LoadServicesFromRegistry()
        {
            var dt = GetServices();

            cmbDependencyServices.DataSource = dt;
            cmbDependencyServices.DisplayMember = nameof(ServiceController.DisplayName);
            cmbDependencyServices.ValueMember = nameof(ServiceController.ServiceName);
            cmbDependencyServices.DropDownStyle = ComboBoxStyle.DropDown;
            cmbDependencyServices.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            cmbDependencyServices.AutoCompleteSource = AutoCompleteSource.ListItems;

            // The rows are ordered by display name, so the first match in that order is
            // preselected; with no match the default selection stays.
            foreach (DataRow row in dt.Rows)
            {
                if (((string)row[nameof(ServiceController.ServiceName)]).StartsWith(MssqlServicePrefix, StringComparison.OrdinalIgnoreCase))
                {
                    cmbDependencyServices.SelectedValue = row[nameof(ServiceController.ServiceName)];
                    break;
                }
            }
        }
        /// <summary>
        /// A null list leaves the list box empty. Each saved name is matched case-insensitively to
        /// an installed service and takes its casing; unmatched names are still listed as "Not
        /// Installed", so saving keeps them.
        /// </summary>
        private void LoadDependencyServices(IEnumerable<string> serviceDependencies)
        {
            if (serviceDependencies == null)
            {
                return;
            }

            var installedServices = ServiceController.GetServices();

            foreach (var dependency in serviceDependencies)
            {
                var installedService = installedServices.FirstOrDefault(s => s.ServiceName.Equals(dependency, StringComparison.OrdinalIgnoreCase));
                if (installedService != null)
                {
                    lsbDependencyServices.Items.Add(new ListItem(installedService.ServiceName, $"{installedService.ServiceName} - {installedService.DisplayName}"));
                }
                else
                {
                    lsbDependencyServices.Items.Add(new ListItem(dependency, $"{dependency} - Not Installed"));
                }
            }
        }

        /// <summary>
        /// With service "Spooler" and display name "Print Spooler", the DisplayName column holds
        /// "Spooler - Print Spooler"; rows are sorted by the service's own display name.
        /// </summary>
        private static DataTable GetServices()
        {
            DataTable dt = new DataTable();

            dt.Columns.Add(nameof(ServiceController.ServiceName), typeof(string));
            dt.Columns.Add(nameof(ServiceController.DisplayName), typeof(string));

            var services = ServiceController.GetServices();

            foreach (var service in services.OrderBy(c => c.DisplayName))
            {
                dt.Rows.Add(service.ServiceName, $"{service.ServiceName} - {service.DisplayName}");
            }

            return dt;
        }
        /// <summary>
        /// These names, in list order, are what the save handler stores as the service
        /// dependencies.
        /// </summary>
        private List<string> GetLsbDependencyServices()
        {
            return lsbDependencyServices.Items.Cast<ListItem>().Select(c => c.ServiceName).ToList();
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            var configParameters = new ConfigParameters
            {
                Server = txtServer.Text,
                Database = txtDatabase.Text,
                Username = txtUsername.Text,
                Password = txtPassword.Text,
                UseWindowsAuth = chkUseWindowsAuth.Checked,
                AutoCreateDatabase = chkAutoCreateDatabase.Checked
            };
            var serviceName = txtServiceName.Text;
            var serviceDependencies = GetLsbDependencyServices();

            // The settings are verified before anything is stored; on any status other than OK
            // nothing is saved and the form stays open.
            var response = new Controllers.ConfigController(_smartApp).Verify(configParameters);

            if (response.Status == HttpStatusCode.OK)
            {
                Controllers.ConfigController.SetLocalConfig(configParameters, serviceName, serviceDependencies);

                // First needs a license setting whose AppName equals this app's name; its EXE flag
                // decides only whether message boxes appear.
                if (LicenseUtility.LicenseSettings.First(c => c.AppName == _smartApp._appName).EXE)
                {
                    MessageBox.Show(Global.InfoConfigSaveWithSucess, _smartApp._appName);
                }
                
                // Setting DialogResult on a modal form closes it and hands OK back to the caller.
                DialogResult = DialogResult.OK;
            }
            else
            {
                if (LicenseUtility.LicenseSettings.First(c => c.AppName == _smartApp._appName).EXE)
                {
                    MessageBox.Show($"{Global.ErrorConfigInvalid}:{Environment.NewLine}{response.Data}", _smartApp._appName);
                }
            }
        }

        private void lsbDependencyServices_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control)
            {
                if (e.KeyCode == Keys.A)
                {
                    // MultiExtended selection mode lets Ctrl+A mark every item.
                    for (int i = 0; i < lsbDependencyServices.Items.Count; i++)
                    {
                        lsbDependencyServices.SetSelected(i, true);
                    }
                    e.SuppressKeyPress = true;
                }
            }

            if (e.KeyCode == Keys.Delete)
            {
                // Removing an item shrinks SelectedItems, so taking index 0 each pass removes
                // every selected item without skipping any.
                while (lsbDependencyServices.SelectedItems.Count > 0)
                {
                    lsbDependencyServices.Items.Remove(lsbDependencyServices.SelectedItems[0]);
                }
                e.SuppressKeyPress = true;
            }
        }
        private void btnAdd_Click(object sender, EventArgs e)
        {
            // The Add button reuses the same add step as pressing Enter in the combo box.
            CmbDependencyServices_SelectionChangeCommitted(null, null);
        }
        private void btnRemove_Click(object sender, EventArgs e)
        {
            // Only SelectedItem, the first selected entry, is removed here, while the Delete key
            // removes every selected entry.
            if (lsbDependencyServices.SelectedItem != null)
            {
                lsbDependencyServices.Items.Remove(lsbDependencyServices.SelectedItem);
            }
        }
    }
}
