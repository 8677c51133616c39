/*
 * Shows a fixed-size dialog with a key box and a verify button. Clicking the button trims the key
 * and asks the app's Licensing to verify it under the app name. Only when that succeeds is the key
 * stored and DialogResult set to OK, which closes the dialog when it is shown modally.
 */
using System;
using System.Windows.Forms;
using VelvaTo.Core.Localization;
using VelvaTo.SQLServer.Interfaces;
using VelvaTo.SQLServer.Utilities;

namespace VelvaTo.SQLServer.Views
{
    /// <summary>
    /// Asks for the licence key. A key is stored only after the licence server has verified it for
    /// this app.
    /// </summary>
    public class LicenseView : Form
    {
        private readonly ISmartApp _smartApp;
        private readonly bool _canShowMessages;
        private readonly TextBox txtLicenseKey = new TextBox { Dock = DockStyle.Top };
        private readonly Button btnVerify = new Button { Dock = DockStyle.Bottom, Height = 32 };

        public LicenseView(bool canShowMessages, ISmartApp smartApp)
        {
            _canShowMessages = canShowMessages;
            _smartApp = smartApp;

            new FormUtility(_smartApp).Init(this);
            Text = $"{_smartApp._appName} - {Global.InfoLicense}";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(420, 110);
            btnVerify.Text = Global.InfoVerify;
            btnVerify.Click += BtnVerify_Click;
            // Docked controls are laid out from the last one added back to the first. So the label
            // added next sits above the key box, and the button takes the bottom edge.
            Controls.Add(txtLicenseKey);
            Controls.Add(new Label { Dock = DockStyle.Top, Height = 40, Text = Global.InfoNeedValidLicense });
            Controls.Add(btnVerify);
            // Pressing Enter in the key box runs the same verification as clicking the button.
            AcceptButton = btnVerify;
        }

        private void BtnVerify_Click(object sender, EventArgs e)
        {
            var key = txtLicenseKey.Text.Trim();
            var result = _smartApp.Licensing.Verify(_smartApp._appName, key);

            if (result.Item1)
            {
                _smartApp.Licensing.SetLocalLicenseKey(_smartApp._appName, key);
                DialogResult = DialogResult.OK;
            }
            else if (_canShowMessages)
            {
                MessageBox.Show($"{Global.InfoLicenseNotValid}{Environment.NewLine}{result.Item2}", _smartApp._appName);
            }
        }
    }
}
