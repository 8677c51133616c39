namespace VelvaTo.DataProvider.Forms
{
    partial class Config
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button ButtonVerify;
        private System.Windows.Forms.Panel PTop;
        private System.Windows.Forms.RadioButton RbSQLServer;
        private System.Windows.Forms.RadioButton RbOracle;
        private System.Windows.Forms.RadioButton RbSQLite;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox GbConfiguration;
        private System.Windows.Forms.Panel PBottom;
        private VelvaTo.DataProvider.Forms.UserControls.ConfigSQLite ConfigSQLite;
        private VelvaTo.DataProvider.Forms.UserControls.ConfigSQLServer ConfigSQLServer;
        private VelvaTo.DataProvider.Forms.UserControls.ConfigOracle ConfigOracle;
        private System.Windows.Forms.Panel GbConfigurationPanel;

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
            this.ButtonVerify = new System.Windows.Forms.Button();
            this.PTop = new System.Windows.Forms.Panel();
            this.RbSQLServer = new System.Windows.Forms.RadioButton();
            this.RbOracle = new System.Windows.Forms.RadioButton();
            this.RbSQLite = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.GbConfiguration = new System.Windows.Forms.GroupBox();
            this.GbConfigurationPanel = new System.Windows.Forms.Panel();
            this.ConfigSQLite = new VelvaTo.DataProvider.Forms.UserControls.ConfigSQLite();
            this.ConfigSQLServer = new VelvaTo.DataProvider.Forms.UserControls.ConfigSQLServer();
            this.ConfigOracle = new VelvaTo.DataProvider.Forms.UserControls.ConfigOracle();
            this.PBottom = new System.Windows.Forms.Panel();
            this.PTop.SuspendLayout();
            this.GbConfiguration.SuspendLayout();
            this.GbConfigurationPanel.SuspendLayout();
            this.PBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonVerify
            // 
            this.ButtonVerify.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.ButtonVerify.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.ButtonVerify.Location = new System.Drawing.Point(15, 15);
            this.ButtonVerify.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ButtonVerify.Name = "ButtonVerify";
            this.ButtonVerify.Size = new System.Drawing.Size(621, 37);
            this.ButtonVerify.TabIndex = 2;
            this.ButtonVerify.Text = "Verificar";
            this.ButtonVerify.UseVisualStyleBackColor = true;
            this.ButtonVerify.Click += new System.EventHandler(this.ButtonVerify_Click);
            // 
            // PTop
            // 
            this.PTop.Controls.Add(this.RbOracle);
            this.PTop.Controls.Add(this.RbSQLServer);
            this.PTop.Controls.Add(this.RbSQLite);
            this.PTop.Controls.Add(this.label1);
            this.PTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.PTop.Location = new System.Drawing.Point(0, 0);
            this.PTop.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.PTop.Name = "PTop";
            this.PTop.Size = new System.Drawing.Size(651, 82);
            this.PTop.TabIndex = 10;
            // 
            // RbSQLServer
            // 
            this.RbSQLServer.AutoSize = true;
            this.RbSQLServer.Location = new System.Drawing.Point(100, 43);
            this.RbSQLServer.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.RbSQLServer.Name = "RbSQLServer";
            this.RbSQLServer.Size = new System.Drawing.Size(97, 20);
            this.RbSQLServer.TabIndex = 10;
            this.RbSQLServer.Text = "SQL Server";
            this.RbSQLServer.UseVisualStyleBackColor = true;
            this.RbSQLServer.CheckedChanged += new System.EventHandler(this.RbSQLServer_CheckedChanged);
            // 
            // RbOracle
            // 
            this.RbOracle.AutoSize = true;
            this.RbOracle.Location = new System.Drawing.Point(213, 43);
            this.RbOracle.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.RbOracle.Name = "RbOracle";
            this.RbOracle.Size = new System.Drawing.Size(67, 20);
            this.RbOracle.TabIndex = 11;
            this.RbOracle.Text = "Oracle";
            this.RbOracle.UseVisualStyleBackColor = true;
            this.RbOracle.CheckedChanged += new System.EventHandler(this.RbOracle_CheckedChanged);
            // 
            // RbSQLite
            // 
            this.RbSQLite.AutoSize = true;
            this.RbSQLite.Checked = true;
            this.RbSQLite.Location = new System.Drawing.Point(16, 43);
            this.RbSQLite.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.RbSQLite.Name = "RbSQLite";
            this.RbSQLite.Size = new System.Drawing.Size(68, 20);
            this.RbSQLite.TabIndex = 0;
            this.RbSQLite.TabStop = true;
            this.RbSQLite.Text = "SQLite";
            this.RbSQLite.UseVisualStyleBackColor = true;
            this.RbSQLite.CheckedChanged += new System.EventHandler(this.RbSQLite_CheckedChanged);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label1.Location = new System.Drawing.Point(16, 11);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(620, 28);
            this.label1.TabIndex = 9;
            this.label1.Text = "Provider";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // GbConfiguration
            // 
            this.GbConfiguration.Controls.Add(this.GbConfigurationPanel);
            this.GbConfiguration.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GbConfiguration.Location = new System.Drawing.Point(0, 82);
            this.GbConfiguration.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.GbConfiguration.Name = "GbConfiguration";
            this.GbConfiguration.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.GbConfiguration.Size = new System.Drawing.Size(651, 149);
            this.GbConfiguration.TabIndex = 11;
            this.GbConfiguration.TabStop = false;
            this.GbConfiguration.Text = "Configurações";
            // 
            // GbConfigurationPanel
            // 
            this.GbConfigurationPanel.AutoScroll = true;
            this.GbConfigurationPanel.Controls.Add(this.ConfigSQLite);
            this.GbConfigurationPanel.Controls.Add(this.ConfigSQLServer);
            this.GbConfigurationPanel.Controls.Add(this.ConfigOracle);
            this.GbConfigurationPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GbConfigurationPanel.Location = new System.Drawing.Point(4, 19);
            this.GbConfigurationPanel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.GbConfigurationPanel.Name = "GbConfigurationPanel";
            this.GbConfigurationPanel.Size = new System.Drawing.Size(643, 126);
            this.GbConfigurationPanel.TabIndex = 2;
            // 
            // ConfigSQLite
            // 
            this.ConfigSQLite.Location = new System.Drawing.Point(352, 23);
            this.ConfigSQLite.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.ConfigSQLite.Name = "ConfigSQLite";
            this.ConfigSQLite.Size = new System.Drawing.Size(217, 80);
            this.ConfigSQLite.TabIndex = 0;
            // 
            // ConfigSQLServer
            // 
            this.ConfigSQLServer.Location = new System.Drawing.Point(96, 28);
            this.ConfigSQLServer.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ConfigSQLServer.Name = "ConfigSQLServer";
            this.ConfigSQLServer.Size = new System.Drawing.Size(71, 75);
            this.ConfigSQLServer.TabIndex = 1;
            // 
            // ConfigOracle
            // 
            this.ConfigOracle.Location = new System.Drawing.Point(184, 28);
            this.ConfigOracle.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ConfigOracle.Name = "ConfigOracle";
            this.ConfigOracle.Size = new System.Drawing.Size(71, 75);
            this.ConfigOracle.TabIndex = 2;
            this.ConfigOracle.Visible = false;
            // 
            // PBottom
            // 
            this.PBottom.Controls.Add(this.ButtonVerify);
            this.PBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PBottom.Location = new System.Drawing.Point(0, 231);
            this.PBottom.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.PBottom.Name = "PBottom";
            this.PBottom.Size = new System.Drawing.Size(651, 64);
            this.PBottom.TabIndex = 12;
            // 
            // Config
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(651, 295);
            this.Controls.Add(this.GbConfiguration);
            this.Controls.Add(this.PBottom);
            this.Controls.Add(this.PTop);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "Config";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ConfigView";
            this.PTop.ResumeLayout(false);
            this.PTop.PerformLayout();
            this.GbConfiguration.ResumeLayout(false);
            this.GbConfigurationPanel.ResumeLayout(false);
            this.PBottom.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
