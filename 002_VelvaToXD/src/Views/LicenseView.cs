/*
 * A small dialog prefilled with the app's stored key. Pressing the button builds a
 * LicensingController from the same app and message flag, then checks the trimmed text against the
 * app's name. On success it saves that key locally and closes with OK; on failure it stays open
 * and shows a message only when messages are allowed.
 */
using System;
using System.Windows.Forms;
using VelvaTo.XD.Controllers;
using VelvaTo.XD.Interfaces;

namespace VelvaTo.XD.Views
{
    /// <summary>
    /// Asks for the licence key; the key is stored only when the licence server confirms it.
    /// </summary>
    public class LicenseView : Form
    {
        private readonly ISmartApp _smartApp;
        private readonly bool _canShowMessages;
        private readonly TextBox txtKey = new TextBox { Dock = DockStyle.Top };

        public LicenseView(bool canShowMessages, ISmartApp smartApp)
        {
            _smartApp = smartApp;
            _canShowMessages = canShowMessages;
            Text = $"{_smartApp._appName} - {Core.Localization.Global.InfoLicense}";
            Width = 420;
            Height = 140;
            txtKey.Text = _smartApp._licenseKey;

            var btnVerify = new Button { Text = Core.Localization.Global.InfoVerify, Dock = DockStyle.Bottom };
            btnVerify.Click += BtnVerify_Click;
            Controls.Add(btnVerify);
            Controls.Add(txtKey);
        }

        private void BtnVerify_Click(object sender, EventArgs e)
        {
            var licensing = new LicensingController(_smartApp, _canShowMessages);
            // Item1 is the verdict. Item2 is the reason text that follows the localised not-valid
            // message on failure.
            var result = licensing.Verify(_smartApp._appName, txtKey.Text.Trim());
            if (result.Item1)
            {
                licensing.SetLocalLicenseKey(_smartApp._appName, txtKey.Text.Trim());
                DialogResult = DialogResult.OK;
                Close();
            }
            else if (_canShowMessages)
            {
                MessageBox.Show(Core.Localization.Global.InfoLicenseNotValid + " " + result.Item2, _smartApp._appName, MessageBoxButtons.OK);
            }
        }
    }
}
