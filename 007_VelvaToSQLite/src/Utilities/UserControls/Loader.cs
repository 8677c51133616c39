/*
 * A user control that shows a centered "Loading" label whose trailing dots are animated by a
 * one-second timer. Start attaches the tick handler, resets the text and brings the control to the
 * front. Stop halts the timer, sends the control to the back and detaches the handler, so the two
 * calls are meant to be made in pairs.
 */
using System.Linq;
using System.Windows.Forms;

namespace VelvaTo.SQLite.Utilities.UserControls
{
    public partial class Loader : UserControl
    {
        readonly string _text = "Loading";

        public Loader()
        {
            InitializeComponent();
        }

        private void timerInterval_Tick(object sender, System.EventArgs e)
        {
            // The timer is paused while the label is rewritten and re-enabled afterwards.
            timerInterval.Enabled = false;

            var dots = string.Empty;            

            // Counting the dots cycles the text from "Loading" to "Loading ." to "Loading .." to
            // "Loading ...". Three dots hit the default case and give "Loading " with no dots,
            // which restarts the cycle.
            switch (label.Text.Count(l => l is '.'))
            {
                case 0:
                    dots = ".";
                    break;
                case 1:
                    dots = "..";
                    break;
                case 2:
                    dots = "...";
                    break;
                default:
                    dots = "";
                    break;
            }

            label.Text = string.Format("{0} {1}", _text, dots);

            timerInterval.Enabled = true;
        }

        public void Start()
        {
            timerInterval.Tick += timerInterval_Tick;
            label.Text = _text;
            timerInterval.Enabled = true;
            BringToFront();
            timerInterval.Start();
        }

        public void Stop()
        {
            timerInterval.Enabled = false;
            SendToBack();
            timerInterval.Stop();
            timerInterval.Tick -= timerInterval_Tick;
        }
    }
}
