namespace VelvaTo.DataProvider.Forms.UserControls
{
    partial class ConfigOracle
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label LabelHost;
        private System.Windows.Forms.TextBox TxtHost;
        private System.Windows.Forms.Label LabelPort;
        private System.Windows.Forms.TextBox TxtPort;
        private System.Windows.Forms.Label LabelOracleServiceName;
        private System.Windows.Forms.TextBox TxtOracleServiceName;
        private System.Windows.Forms.Label LabelDataSource;
        private System.Windows.Forms.TextBox TxtDataSource;
        private System.Windows.Forms.Label LabelUsername;
        private System.Windows.Forms.TextBox TxtUsername;
        private System.Windows.Forms.Label LabelPassword;
        private System.Windows.Forms.TextBox TxtPassword;
        private System.Windows.Forms.Label LabelSchema;
        private System.Windows.Forms.TextBox TxtSchema;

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
            this.LabelHost = new System.Windows.Forms.Label();
            this.TxtHost = new System.Windows.Forms.TextBox();
            this.LabelPort = new System.Windows.Forms.Label();
            this.TxtPort = new System.Windows.Forms.TextBox();
            this.LabelOracleServiceName = new System.Windows.Forms.Label();
            this.TxtOracleServiceName = new System.Windows.Forms.TextBox();
            this.LabelDataSource = new System.Windows.Forms.Label();
            this.TxtDataSource = new System.Windows.Forms.TextBox();
            this.LabelUsername = new System.Windows.Forms.Label();
            this.TxtUsername = new System.Windows.Forms.TextBox();
            this.LabelPassword = new System.Windows.Forms.Label();
            this.TxtPassword = new System.Windows.Forms.TextBox();
            this.LabelSchema = new System.Windows.Forms.Label();
            this.TxtSchema = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // LabelHost
            // 
            this.LabelHost.Location = new System.Drawing.Point(12, 11);
            this.LabelHost.Name = "LabelHost";
            this.LabelHost.Size = new System.Drawing.Size(130, 22);
            this.LabelHost.TabIndex = 0;
            this.LabelHost.Text = "Host";
            // 
            // TxtHost
            // 
            this.TxtHost.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.TxtHost.Location = new System.Drawing.Point(150, 8);
            this.TxtHost.Name = "TxtHost";
            this.TxtHost.Size = new System.Drawing.Size(470, 22);
            this.TxtHost.TabIndex = 1;
            // 
            // LabelPort
            // 
            this.LabelPort.Location = new System.Drawing.Point(12, 45);
            this.LabelPort.Name = "LabelPort";
            this.LabelPort.Size = new System.Drawing.Size(130, 22);
            this.LabelPort.TabIndex = 2;
            this.LabelPort.Text = "Port";
            // 
            // TxtPort
            // 
            this.TxtPort.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.TxtPort.Location = new System.Drawing.Point(150, 42);
            this.TxtPort.Name = "TxtPort";
            this.TxtPort.Size = new System.Drawing.Size(470, 22);
            this.TxtPort.TabIndex = 3;
            // 
            // LabelOracleServiceName
            // 
            this.LabelOracleServiceName.Location = new System.Drawing.Point(12, 79);
            this.LabelOracleServiceName.Name = "LabelOracleServiceName";
            this.LabelOracleServiceName.Size = new System.Drawing.Size(130, 22);
            this.LabelOracleServiceName.TabIndex = 4;
            this.LabelOracleServiceName.Text = "Service name";
            // 
            // TxtOracleServiceName
            // 
            this.TxtOracleServiceName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.TxtOracleServiceName.Location = new System.Drawing.Point(150, 76);
            this.TxtOracleServiceName.Name = "TxtOracleServiceName";
            this.TxtOracleServiceName.Size = new System.Drawing.Size(470, 22);
            this.TxtOracleServiceName.TabIndex = 5;
            // 
            // LabelDataSource
            // 
            this.LabelDataSource.Location = new System.Drawing.Point(12, 113);
            this.LabelDataSource.Name = "LabelDataSource";
            this.LabelDataSource.Size = new System.Drawing.Size(130, 22);
            this.LabelDataSource.TabIndex = 6;
            this.LabelDataSource.Text = "Data source";
            // 
            // TxtDataSource
            // 
            this.TxtDataSource.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.TxtDataSource.Location = new System.Drawing.Point(150, 110);
            this.TxtDataSource.Name = "TxtDataSource";
            this.TxtDataSource.Size = new System.Drawing.Size(470, 22);
            this.TxtDataSource.TabIndex = 7;
            // 
            // LabelUsername
            // 
            this.LabelUsername.Location = new System.Drawing.Point(12, 147);
            this.LabelUsername.Name = "LabelUsername";
            this.LabelUsername.Size = new System.Drawing.Size(130, 22);
            this.LabelUsername.TabIndex = 8;
            this.LabelUsername.Text = "Username";
            // 
            // TxtUsername
            // 
            this.TxtUsername.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.TxtUsername.Location = new System.Drawing.Point(150, 144);
            this.TxtUsername.Name = "TxtUsername";
            this.TxtUsername.Size = new System.Drawing.Size(470, 22);
            this.TxtUsername.TabIndex = 9;
            // 
            // LabelPassword
            // 
            this.LabelPassword.Location = new System.Drawing.Point(12, 181);
            this.LabelPassword.Name = "LabelPassword";
            this.LabelPassword.Size = new System.Drawing.Size(130, 22);
            this.LabelPassword.TabIndex = 10;
            this.LabelPassword.Text = "Password";
            // 
            // TxtPassword
            // 
            this.TxtPassword.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.TxtPassword.Location = new System.Drawing.Point(150, 178);
            this.TxtPassword.Name = "TxtPassword";
            this.TxtPassword.Size = new System.Drawing.Size(470, 22);
            this.TxtPassword.TabIndex = 11;
            this.TxtPassword.UseSystemPasswordChar = true;
            // 
            // LabelSchema
            // 
            this.LabelSchema.Location = new System.Drawing.Point(12, 215);
            this.LabelSchema.Name = "LabelSchema";
            this.LabelSchema.Size = new System.Drawing.Size(130, 22);
            this.LabelSchema.TabIndex = 12;
            this.LabelSchema.Text = "Schema";
            // 
            // TxtSchema
            // 
            this.TxtSchema.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.TxtSchema.Location = new System.Drawing.Point(150, 212);
            this.TxtSchema.Name = "TxtSchema";
            this.TxtSchema.Size = new System.Drawing.Size(470, 22);
            this.TxtSchema.TabIndex = 13;
            // 
            // ConfigOracle
            // 
            this.Controls.Add(this.LabelHost);
            this.Controls.Add(this.TxtHost);
            this.Controls.Add(this.LabelPort);
            this.Controls.Add(this.TxtPort);
            this.Controls.Add(this.LabelOracleServiceName);
            this.Controls.Add(this.TxtOracleServiceName);
            this.Controls.Add(this.LabelDataSource);
            this.Controls.Add(this.TxtDataSource);
            this.Controls.Add(this.LabelUsername);
            this.Controls.Add(this.TxtUsername);
            this.Controls.Add(this.LabelPassword);
            this.Controls.Add(this.TxtPassword);
            this.Controls.Add(this.LabelSchema);
            this.Controls.Add(this.TxtSchema);
            this.Name = "ConfigOracle";
            this.Size = new System.Drawing.Size(632, 245);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
