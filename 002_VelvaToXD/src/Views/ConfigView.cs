/*
 * Shows the XD product, company ID, licence file path and machine ID in a two-column table,
 * starting from the app's current values. Save writes the values to the ini file through
 * ConfigController before verifying them, so a failed check still leaves them stored. Only an OK
 * response sets DialogResult and closes. Cancel, or Escape through CancelButton, closes with
 * DialogResult.Cancel.
 */
using System;
using System.Net;
using System.Windows.Forms;
using VelvaTo.XD.Controllers;
using VelvaTo.XD.Interfaces;

namespace VelvaTo.XD.Views
{
    /// <summary>
    /// Asks for the XD product, company, licence file and machine; OK only once the Engine opens
    /// the company with them.
    /// </summary>
    public class ConfigView : Form
    {
        private readonly ISmartApp _smartApp;
        private readonly ComboBox cmbProduct = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private readonly TextBox txtCompanyID = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtPathToLicense = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox txtMachineID = new TextBox { Dock = DockStyle.Fill };

        public ConfigView(ISmartApp smartApp)
        {
            _smartApp = smartApp;
            Text = $"{_smartApp._appName} - {Core.Localization.Global.InfoConfig}";
            Width = 480;
            Height = 240;

            // The product list holds every value of SageProduct, and the DropDownList style allows
            // no free text.
            cmbProduct.DataSource = Enum.GetValues(typeof(SmartApp.SageProduct));
            cmbProduct.SelectedItem = _smartApp._sageProduct;
            txtCompanyID.Text = _smartApp._sageCompanyID;
            txtPathToLicense.Text = _smartApp._pathToLicense;
            txtMachineID.Text = _smartApp._machineID;

            // With two columns the panel fills left to right, so each AddRow puts its label in the
            // first column and its control in the second, and the two buttons share the last row.
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            AddRow(layout, "SageProduct", cmbProduct);
            AddRow(layout, "SageCompanyID", txtCompanyID);
            AddRow(layout, "PathToLicense", txtPathToLicense);
            AddRow(layout, "MachineID", txtMachineID);

            var btnSave = new Button { Text = Core.Localization.Global.InfoVerify };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            btnSave.Click += BtnSave_Click;
            layout.Controls.Add(btnSave);
            layout.Controls.Add(btnCancel);
            Controls.Add(layout);
            CancelButton = btnCancel;
        }

        private static void AddRow(TableLayoutPanel layout, string label, Control control)
        {
            layout.Controls.Add(new Label { Text = label, AutoSize = true });
            layout.Controls.Add(control);
        }

        /// <summary>
        /// Saves the values to the ini file, then verifies them; the dialog closes only when the
        /// company opens.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            var config = new ConfigController(_smartApp);
            // SelectedItem holds a boxed SageProduct from the list, so the cast gives the chosen
            // product.
            var product = (SmartApp.SageProduct)cmbProduct.SelectedItem;
            config.SetLocalConfig(product, txtCompanyID.Text, txtPathToLicense.Text, txtMachineID.Text);

            // Verify gets the same field values directly instead of reading them back from the ini
            // file.
            var response = config.Verify(product, txtCompanyID.Text, txtPathToLicense.Text, txtMachineID.Text);
            if (response.Status == HttpStatusCode.OK)
            {
                DialogResult = DialogResult.OK;
                // Close also ends a form shown with Show, where setting DialogResult alone would
                // not close it.
                Close();
            }
            else
            {
                // The response's Data holds the reason and follows the error text.
                MessageBox.Show(Core.Localization.Global.ErrorConfigInvalid + " " + response.Data, _smartApp._appName, MessageBoxButtons.OK);
            }
        }
    }
}
