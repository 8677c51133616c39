namespace VelvaTo.DataProvider.Forms.UserControls
{
    partial class ConfigSQLServer
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label LabelServer;
        private System.Windows.Forms.TextBox TxtServer;
        private System.Windows.Forms.Label LabelDatabase;
        private System.Windows.Forms.TextBox TxtDatabase;
        private System.Windows.Forms.CheckBox ChkUseWindowsAuth;
        private System.Windows.Forms.Label LabelUsername;
        private System.Windows.Forms.TextBox TxtUsername;
        private System.Windows.Forms.Label LabelPassword;
        private System.Windows.Forms.TextBox TxtPassword;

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
            this.LabelServer = new System.Windows.Forms.Label();
            this.TxtServer = new System.Windows.Forms.TextBox();
            this.LabelDatabase = new System.Windows.Forms.Label();
            this.TxtDatabase = new System.Windows.Forms.TextBox();
            this.ChkUseWindowsAuth = new System.Windows.Forms.CheckBox();
            this.LabelUsername = new System.Windows.Forms.Label();
            this.TxtUsername = new System.Windows.Forms.TextBox();
            this.LabelPassword = new System.Windows.Forms.Label();
            this.TxtPassword = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // LabelServer
            // 
            this.LabelServer.Location = new System.Drawing.Point(12, 11);
            this.LabelServer.Name = "LabelServer";
            this.LabelServer.Size = new System.Drawing.Size(130, 22);
            this.LabelServer.TabIndex = 0;
            this.LabelServer.Text = "Server";
            // 
            // TxtServer
            // 
            this.TxtServer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.TxtServer.Location = new System.Drawing.Point(150, 8);
            this.TxtServer.Name = "TxtServer";
            this.TxtServer.Size = new System.Drawing.Size(470, 22);
            this.TxtServer.TabIndex = 1;
            // 
            // LabelDatabase
            // 
            this.LabelDatabase.Location = new System.Drawing.Point(12, 45);
            this.LabelDatabase.Name = "LabelDatabase";
            this.LabelDatabase.Size = new System.Drawing.Size(130, 22);
            this.LabelDatabase.TabIndex = 2;
            this.LabelDatabase.Text = "Database";
            // 
            // TxtDatabase
            // 
            this.TxtDatabase.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.TxtDatabase.Location = new System.Drawing.Point(150, 42);
            this.TxtDatabase.Name = "TxtDatabase";
            this.TxtDatabase.Size = new System.Drawing.Size(470, 22);
            this.TxtDatabase.TabIndex = 3;
            // 
            // ChkUseWindowsAuth
            // 
            this.ChkUseWindowsAuth.AutoSize = true;
            this.ChkUseWindowsAuth.Location = new System.Drawing.Point(150, 76);
            this.ChkUseWindowsAuth.Name = "ChkUseWindowsAuth";
            this.ChkUseWindowsAuth.TabIndex = 4;
            this.ChkUseWindowsAuth.Text = "Use Windows authentication";
            this.ChkUseWindowsAuth.UseVisualStyleBackColor = true;
            this.ChkUseWindowsAuth.CheckedChanged += new System.EventHandler(this.ChkUseWindowsAuth_CheckedChanged);
            // 
            // LabelUsername
            // 
            this.LabelUsername.Location = new System.Drawing.Point(12, 109);
            this.LabelUsername.Name = "LabelUsername";
            this.LabelUsername.Size = new System.Drawing.Size(130, 22);
            this.LabelUsername.TabIndex = 5;
            this.LabelUsername.Text = "Username";
            // 
            // TxtUsername
            // 
            this.TxtUsername.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.TxtUsername.Location = new System.Drawing.Point(150, 106);
            this.TxtUsername.Name = "TxtUsername";
            this.TxtUsername.Size = new System.Drawing.Size(470, 22);
            this.TxtUsername.TabIndex = 6;
            // 
            // LabelPassword
            // 
            this.LabelPassword.Location = new System.Drawing.Point(12, 143);
            this.LabelPassword.Name = "LabelPassword";
            this.LabelPassword.Size = new System.Drawing.Size(130, 22);
            this.LabelPassword.TabIndex = 7;
            this.LabelPassword.Text = "Password";
            // 
            // TxtPassword
            // 
            this.TxtPassword.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.TxtPassword.Location = new System.Drawing.Point(150, 140);
            this.TxtPassword.Name = "TxtPassword";
            this.TxtPassword.Size = new System.Drawing.Size(470, 22);
            this.TxtPassword.TabIndex = 8;
            this.TxtPassword.UseSystemPasswordChar = true;
            // 
            // ConfigSQLServer
            // 
            this.Controls.Add(this.LabelServer);
            this.Controls.Add(this.TxtServer);
            this.Controls.Add(this.LabelDatabase);
            this.Controls.Add(this.TxtDatabase);
            this.Controls.Add(this.ChkUseWindowsAuth);
            this.Controls.Add(this.LabelUsername);
            this.Controls.Add(this.TxtUsername);
            this.Controls.Add(this.LabelPassword);
            this.Controls.Add(this.TxtPassword);
            this.Name = "ConfigSQLServer";
            this.Size = new System.Drawing.Size(632, 225);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
