/*
 * A small borderless form that hosts a loader user control, and hands that control an action to
 * run together with a fresh cancellation token.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace VelvaTo.SQLite.Views
{
    public class FormLoader : Form
    {
        public FormLoader()
        {
            InitializeComponent();
        }

        public FormLoader(Action actionToExecute) : this()
        {
            ActionToExecute = actionToExecute;
        }

        public Action ActionToExecute { get; set; }
        protected CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>
        /// As async void, callers can neither await completion nor catch exceptions from it;
        /// nothing runs when no action is set, and each call replaces the token source with a new
        /// one.
        /// </summary>
        public async void ProcessAsync()
        {
            if (ActionToExecute != null)
            {
                CancellationTokenSource = new CancellationTokenSource();
                await userControlLoader.ProcessAsync(ActionToExecute, CancellationTokenSource.Token);
            }
        }

        #region Designer

        private System.ComponentModel.IContainer components = null;
        private VelvaTo.SQLite.Views.UserControls.UserControlLoader userControlLoader;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            userControlLoader = new VelvaTo.SQLite.Views.UserControls.UserControlLoader();
            SuspendLayout();
            // 
            // userControlLoader
            // 
            userControlLoader.Dock = System.Windows.Forms.DockStyle.Fill;
            userControlLoader.Location = new System.Drawing.Point(0, 0);
            userControlLoader.Name = "userControlLoader";
            userControlLoader.Size = new System.Drawing.Size(187, 53);
            userControlLoader.TabIndex = 0;
            // 
            // FormLoader
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(187, 53);
            Controls.Add(userControlLoader);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Name = "FormLoader";
            Text = "FormLoader";
            ResumeLayout(false);
        }

        #endregion Designer
    }
}
