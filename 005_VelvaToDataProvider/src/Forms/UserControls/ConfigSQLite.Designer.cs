namespace VelvaTo.DataProvider.Forms.UserControls
{
    partial class ConfigSQLite
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label LabelPathToDatabase;
        private System.Windows.Forms.TextBox TxtPathToDatabase;
        private System.Windows.Forms.Button ButtonBrowse;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.LabelPathToDatabase = new System.Windows.Forms.Label();
            this.TxtPathToDatabase = new System.Windows.Forms.TextBox();
            this.ButtonBrowse = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LabelPathToDatabase
            // 
            this.LabelPathToDatabase.Location = new System.Drawing.Point(12, 8);
            this.LabelPathToDatabase.Name = "LabelPathToDatabase";
            this.LabelPathToDatabase.Size = new System.Drawing.Size(400, 22);
            this.LabelPathToDatabase.TabIndex = 0;
            this.LabelPathToDatabase.Text = "Database file";
            // 
            // TxtPathToDatabase
            // 
            this.TxtPathToDatabase.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.TxtPathToDatabase.Location = new System.Drawing.Point(12, 34);
            this.TxtPathToDatabase.Name = "TxtPathToDatabase";
            this.TxtPathToDatabase.Size = new System.Drawing.Size(560, 22);
            this.TxtPathToDatabase.TabIndex = 1;
            // 
            // ButtonBrowse
            // 
            this.ButtonBrowse.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.ButtonBrowse.Location = new System.Drawing.Point(580, 33);
            this.ButtonBrowse.Name = "ButtonBrowse";
            this.ButtonBrowse.Size = new System.Drawing.Size(40, 24);
            this.ButtonBrowse.TabIndex = 2;
            this.ButtonBrowse.Text = "...";
            this.ButtonBrowse.UseVisualStyleBackColor = true;
            this.ButtonBrowse.Click += new System.EventHandler(this.ButtonBrowse_Click);
            // 
            // ConfigSQLite
            // 
            this.Controls.Add(this.ButtonBrowse);
            this.Controls.Add(this.TxtPathToDatabase);
            this.Controls.Add(this.LabelPathToDatabase);
            this.Name = "ConfigSQLite";
            this.Size = new System.Drawing.Size(632, 80);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
