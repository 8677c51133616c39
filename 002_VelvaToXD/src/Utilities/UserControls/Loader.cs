/*
 * User control that shows an animated "Loading" label on a one-second timer. Start attaches the
 * tick handler, resets the text and brings the control to the front. Stop halts the timer, sends
 * the control back and detaches the handler. Calls should be paired, because every Start adds one
 * more handler.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace VelvaTo.XD.Utilities.UserControls
{
    public partial class Loader : UserControl
    {
        private const string myLabelBaseText = "Loading";

        public Loader()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Cycles the dots by counting those already in the text: "Loading" becomes "Loading .",
        /// then "Loading ..", then "Loading ...", then "Loading ", and round again. The timer is
        /// paused while the text changes.
        /// </summary>
        private void Timer1_Tick(object sender, EventArgs e)
        {
            this.timer1.Enabled = false;
            var punctuation = string.Empty;

            switch(this.myLabel.Text.Count(c => c == '.'))
            {
                case 0: punctuation = "."; break;

                case 1: punctuation = ".."; break;

                case 2: punctuation = "..."; break;

                case 3: punctuation = ""; break;
            }

            this.myLabel.Text = $"{myLabelBaseText} {punctuation}";

            this.timer1.Enabled = true;
        }

        public void Start()
        {
            this.timer1.Tick += new System.EventHandler(this.Timer1_Tick);

            this.myLabel.Text = myLabelBaseText;
            this.timer1.Enabled = true;
            this.BringToFront();
            this.timer1.Start();
        }

        public void Stop()
        {
            this.timer1.Enabled = false;
            this.SendToBack();
            this.timer1.Stop();
            this.timer1.Tick -= new System.EventHandler(this.Timer1_Tick);
        }
    }
}
