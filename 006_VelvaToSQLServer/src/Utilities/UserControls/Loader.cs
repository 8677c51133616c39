/*
 * User control that shows an animated "Loading" label. Start brings it to the front and runs a
 * one-second timer whose ticks add dots; Stop sends it behind its siblings and halts the timer.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace VelvaTo.SQLServer.Utilities.UserControls {

    public partial class Loader :  UserControl {
        private const string CONST_LOADING_TEXT = "Loading";

        public Loader() {
            InitializeComponent();
        }

        // loading function
        private void LoadingTimer_Tick(object sender, EventArgs e) {
            LoadingTimer.Enabled = false;
            string newText = string.Empty;
            // The dot count drives a cycle: no dots gives "Loading   .", one gives "Loading  ..",
            // two gives "Loading ...", and three reset the label to "Loading".
            switch (LoadingLabel.Text.Count(c => c == '.')) {
                case 0:
                    newText = "   .";
                    break;
                case 1:
                    newText = "  ..";
                    break;
                case 2:
                    newText = " ...";
                    break;
                case 3:
                    newText = "";
                    break;
            }
            LoadingLabel.Text = $"{CONST_LOADING_TEXT}{newText}";
            LoadingTimer.Enabled = true;
        }
        public void Start() {
            // Each Start attaches the handler and each Stop detaches it, so calls must alternate
            // or ticks run twice.
            LoadingTimer.Tick += LoadingTimer_Tick;
            LoadingLabel.Text = CONST_LOADING_TEXT;
            LoadingTimer.Enabled = true;
            BringToFront();
            LoadingTimer.Start();
        }
        public void Stop() {
            LoadingTimer.Enabled = false;
            SendToBack();
            LoadingTimer.Stop();
            LoadingTimer.Tick -= LoadingTimer_Tick;
        }
    }
}
