/*
 * A dialog that hosts a single file-selection user control filling the whole form, and exposes
 * that control's selected file list and grid visibility as its own properties; the control's data
 * is loaded only when the form's Load event fires.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace VelvaTo.SQLite.Views
{
    public class FormFileSelection : Form
    {
        public FormFileSelection()
        {
            InitializeComponent();
        }

        public List<string> SelectedFiles
        {
            get => fileSelectionSettingsUserControl.SelectedFiles;
            set => fileSelectionSettingsUserControl.SelectedFiles = value;
        }

        public bool ShowDataGridView
        {
            get => fileSelectionSettingsUserControl.ShowDataGridView;
            set
            {
                fileSelectionSettingsUserControl.ShowDataGridView = value;
                // The form's size is taken from the control's PanelTopSize, read after the
                // control's own grid setting has been applied.
                Size = fileSelectionSettingsUserControl.PanelTopSize;
            }
        }


        private void FormFileSelection_Load(object sender, System.EventArgs e)
        {
            // Because this runs on Load, properties set on the form after construction and before
            // it is shown are already applied when the control loads its data.
            fileSelectionSettingsUserControl.LoadData();
        }

        #region Designer

        private System.ComponentModel.IContainer components = null;
        private VelvaTo.SQLite.Views.UserControls.FileSelectionSettingsUserControl fileSelectionSettingsUserControl;
        /// <summary>
        /// SynchronizingObject is set to the form, so any watcher events are raised on the UI
        /// thread.
        /// </summary>
        private FileSystemWatcher fileSystemWatcher;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            fileSystemWatcher = new FileSystemWatcher();
            fileSelectionSettingsUserControl = new VelvaTo.SQLite.Views.UserControls.FileSelectionSettingsUserControl();
            ((ISupportInitialize)fileSystemWatcher).BeginInit();
            SuspendLayout();
            // 
            // fileSystemWatcher
            // 
            fileSystemWatcher.EnableRaisingEvents = true;
            fileSystemWatcher.SynchronizingObject = this;
            // 
            // fileSelectionSettingsUserControl
            // 
            fileSelectionSettingsUserControl.Dock = System.Windows.Forms.DockStyle.Fill;
            fileSelectionSettingsUserControl.Filter = null;
            fileSelectionSettingsUserControl.Location = new System.Drawing.Point(0, 0);
            fileSelectionSettingsUserControl.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            fileSelectionSettingsUserControl.Name = "fileSelectionSettingsUserControl";
            fileSelectionSettingsUserControl.ShowDataGridView = true;
            fileSelectionSettingsUserControl.Size = new System.Drawing.Size(800, 450);
            fileSelectionSettingsUserControl.TabIndex = 0;
            // 
            // FormFileSelection
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(800, 450);
            Controls.Add(fileSelectionSettingsUserControl);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormFileSelection";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Load += new System.EventHandler(FormFileSelection_Load);
            ((ISupportInitialize)fileSystemWatcher).EndInit();
            ResumeLayout(false);
        }

        #endregion Designer
    }
}
