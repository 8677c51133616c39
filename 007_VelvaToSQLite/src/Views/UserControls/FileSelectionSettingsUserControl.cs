/*
 * A picker row (a read-only text box and a browse button) sits above a read-only grid. Choosing
 * files in the dialog replaces the whole selection. Every assignment to SelectedFiles refreshes
 * both the text, joined with "; ", and the grid. The grid lists only files that exist, with name,
 * folder, size in bytes and last write time.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace VelvaTo.SQLite.Views.UserControls
{
    /// <summary>
    /// Picks files with an open-file dialog and lists them (name, folder, size, date) in a grid
    /// below the picker.
    /// </summary>
    public class FileSelectionSettingsUserControl : UserControl
    {
        private readonly Panel panelTop = new Panel { Dock = DockStyle.Top, Height = 40 };
        private readonly TextBox txtFiles = new TextBox { ReadOnly = true, Location = new Point(8, 9), Width = 600, Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right };
        private readonly Button btnBrowse = new Button { Text = "...", Location = new Point(616, 8), Width = 40, Anchor = AnchorStyles.Top | AnchorStyles.Right };
        private readonly System.Windows.Forms.DataGridView dataGridView = new System.Windows.Forms.DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
        private List<string> _selectedFiles = new List<string>();

        public FileSelectionSettingsUserControl()
        {
            panelTop.Controls.Add(txtFiles);
            panelTop.Controls.Add(btnBrowse);
            Controls.Add(dataGridView);
            // The grid is added before the panel, so the panel docks to the top first and the grid
            // fills the rest.
            Controls.Add(panelTop);
            btnBrowse.Click += (sender, e) => Browse();
        }

        public string Filter { get; set; }

        public List<string> SelectedFiles
        {
            get => _selectedFiles;
            // Null becomes an empty list. The getter hands out the live list, so changes made to
            // it in place show only after LoadData is called.
            set { _selectedFiles = value ?? new List<string>(); LoadData(); }
        }

        public bool ShowDataGridView
        {
            get => dataGridView.Visible;
            set => dataGridView.Visible = value;
        }

        /// <summary>
        /// The size the hosting form needs to show the picker alone.
        /// </summary>
        public Size PanelTopSize => new Size(Width, panelTop.Height + (ShowDataGridView ? dataGridView.Height : 0) + 40);

        public void LoadData()
        {
            txtFiles.Text = string.Join("; ", _selectedFiles);
            // The anonymous type's properties become the grid's columns. Paths that no longer
            // exist stay in the text box but get no row.
            dataGridView.DataSource = _selectedFiles.Where(File.Exists).Select(f => new FileInfo(f))
                .Select(f => new { f.Name, Folder = f.DirectoryName, Size = f.Length, Modified = f.LastWriteTime }).ToList();
        }

        private void Browse()
        {
            // An empty Filter falls back to all files.
            using (var dialog = new OpenFileDialog { Multiselect = true, Filter = string.IsNullOrEmpty(Filter) ? "All files (*.*)|*.*" : Filter })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    SelectedFiles = dialog.FileNames.ToList();
            }
        }
    }
}
