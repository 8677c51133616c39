/*
 * User control showing a centered "Loading" label whose trailing dots change once per one-second
 * timer tick while started. Start attaches the tick handler, resets the text, brings the control
 * to the front and runs the timer. Stop reverses each step. Calls should alternate, since two
 * Starts without a Stop attach the handler twice.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace VelvaTo.Oracle.Utilities.UserControls
{
    public class Loader : UserControl
    {
        private const string DEFAULT_TEXT = "Loading";
        private System.ComponentModel.IContainer components;
        private Label lblLoading;
        private Timer tmrLoader;
        
        public Loader()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// The timer is paused while the text changes and resumed afterwards. The dot count drives
        /// the cycle: "Loading" to "Loading." to "Loading.." to "Loading..." and back to "Loading".
        /// A count above three matches no case, so dot stays empty and the text resets.
        /// </summary>
        private void tmrLoader_Tick(object sender, EventArgs e)
        {
            tmrLoader.Enabled = false;
            string dot = string.Empty;

            switch (lblLoading.Text.Count(c => c == '.'))
            {
                case 0:
                    dot = ".";
                    break;
                case 1:
                    dot = "..";
                    break;
                case 2:
                    dot = "...";
                    break;
                case 3:
                    dot = "";
                    break;
            }
            
            lblLoading.Text = string.Format("{0}{1}", DEFAULT_TEXT, dot);
            //Re-enable the Timer.
            tmrLoader.Enabled = true;
        }
        
        public void Start()
        {
            //Then attach the event handler.
            tmrLoader.Tick += tmrLoader_Tick;
            lblLoading.Text = DEFAULT_TEXT;
            //Enable Timer.
            tmrLoader.Enabled = true;
            this.BringToFront();
            tmrLoader.Start();
        }
        
        public void Stop()
        {
            //Disable Timer.
            tmrLoader.Enabled = false;
            // The control stays in place, sent behind its sibling controls rather than removed.
            this.SendToBack();
            tmrLoader.Stop();
            tmrLoader.Tick -= tmrLoader_Tick;
        }

        /// <summary>
        /// Disposing the container also disposes the timer it owns.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            lblLoading = new Label();
            tmrLoader = new Timer(components);
            SuspendLayout();
            // 
            // lblLoading
            // 
            lblLoading.Dock = DockStyle.Fill;
            lblLoading.Location = new System.Drawing.Point(0, 0);
            lblLoading.Name = "lblLoading";
            lblLoading.Size = new System.Drawing.Size(693, 328);
            lblLoading.TabIndex = 0;
            lblLoading.Text = "Loading";
            lblLoading.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tmrLoader
            // 
            tmrLoader.Interval = 1000;
            // 
            // Loader
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(lblLoading);
            Name = "Loader";
            Size = new System.Drawing.Size(693, 328);
            ResumeLayout(false);
        }

        #endregion
    }
}
