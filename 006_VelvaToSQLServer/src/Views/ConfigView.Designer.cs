namespace VelvaTo.SQLServer.Views
{
    partial class ConfigView
    {
        private System.ComponentModel.IContainer components = null;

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
            this.btnSave = new System.Windows.Forms.Button();
            this.lblServer = new System.Windows.Forms.Label();
            this.txtServer = new System.Windows.Forms.TextBox();
            this.lblDatabase = new System.Windows.Forms.Label();
            this.txtDatabase = new System.Windows.Forms.TextBox();
            this.chkUseWindowsAuth = new System.Windows.Forms.CheckBox();
            this.chkAutoCreateDatabase = new System.Windows.Forms.CheckBox();
            this.lblUsername = new System.Windows.Forms.Label();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblServiceName = new System.Windows.Forms.Label();
            this.txtServiceName = new System.Windows.Forms.TextBox();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.lblDependencyServices = new System.Windows.Forms.Label();
            this.cmbDependencyServices = new System.Windows.Forms.ComboBox();
            this.lsbDependencyServices = new System.Windows.Forms.ListBox();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabDatabase = new System.Windows.Forms.TabPage();
            this.tabService = new System.Windows.Forms.TabPage();
            this.pnlBottom.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.tabDatabase.SuspendLayout();
            this.tabService.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSave
            // 
            this.btnSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.btnSave.Font = new System.Drawing.Font(StringLookup.ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSave.Location = new System.Drawing.Point(12, 14);
            this.btnSave.Name = StringLookup.ResourceStrings.ReadString(3591);
            this.btnSave.Size = new System.Drawing.Size(509, 30);
            this.btnSave.TabIndex = 0;
            this.btnSave.Text = StringLookup.ResourceStrings.ReadString(3616);
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.BtnSave_Click);
            // 
            // lblServer
            // 
            this.lblServer.Font = new System.Drawing.Font(StringLookup.ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblServer.Location = new System.Drawing.Point(8, 10);
            this.lblServer.Name = StringLookup.ResourceStrings.ReadString(3635);
            this.lblServer.Size = new System.Drawing.Size(400, 23);
            this.lblServer.TabIndex = 0;
            this.lblServer.Text = StringLookup.ResourceStrings.ReadString(3654);
            // 
            // txtServer
            // 
            this.txtServer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txtServer.Font = new System.Drawing.Font(StringLookup.ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtServer.Location = new System.Drawing.Point(8, 36);
            this.txtServer.Name = StringLookup.ResourceStrings.ReadString(3679);
            this.txtServer.Size = new System.Drawing.Size(509, 23);
            this.txtServer.TabIndex = 1;
            // 
            // lblDatabase
            // 
            this.lblDatabase.Font = new System.Drawing.Font(StringLookup.ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDatabase.Location = new System.Drawing.Point(8, 68);
            this.lblDatabase.Name = StringLookup.ResourceStrings.ReadString(3696);
            this.lblDatabase.Size = new System.Drawing.Size(400, 23);
            this.lblDatabase.TabIndex = 2;
            this.lblDatabase.Text = StringLookup.ResourceStrings.ReadString(3719);
            // 
            // txtDatabase
            // 
            this.txtDatabase.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txtDatabase.Font = new System.Drawing.Font(StringLookup.ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDatabase.Location = new System.Drawing.Point(8, 94);
            this.txtDatabase.Name = StringLookup.ResourceStrings.ReadString(3746);
            this.txtDatabase.Size = new System.Drawing.Size(509, 23);
            this.txtDatabase.TabIndex = 3;
            // 
            // chkUseWindowsAuth
            // 
            this.chkUseWindowsAuth.Font = new System.Drawing.Font(StringLookup.ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkUseWindowsAuth.Location = new System.Drawing.Point(8, 128);
            this.chkUseWindowsAuth.Name = StringLookup.ResourceStrings.ReadString(3767);
            this.chkUseWindowsAuth.Size = new System.Drawing.Size(220, 23);
            this.chkUseWindowsAuth.TabIndex = 4;
            this.chkUseWindowsAuth.Text = StringLookup.ResourceStrings.ReadString(3800);
            this.chkUseWindowsAuth.UseVisualStyleBackColor = true;
            // 
            // chkAutoCreateDatabase
            // 
            this.chkAutoCreateDatabase.Font = new System.Drawing.Font(StringLookup.ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkAutoCreateDatabase.Location = new System.Drawing.Point(234, 128);
            this.chkAutoCreateDatabase.Name = StringLookup.ResourceStrings.ReadString(3841);
            this.chkAutoCreateDatabase.Size = new System.Drawing.Size(283, 23);
            this.chkAutoCreateDatabase.TabIndex = 5;
            this.chkAutoCreateDatabase.Text = StringLookup.ResourceStrings.ReadString(3882);
            this.chkAutoCreateDatabase.UseVisualStyleBackColor = true;
            // 
            // lblUsername
            // 
            this.lblUsername.Font = new System.Drawing.Font(StringLookup.ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblUsername.Location = new System.Drawing.Point(8, 158);
            this.lblUsername.Name = StringLookup.ResourceStrings.ReadString(3951);
            this.lblUsername.Size = new System.Drawing.Size(400, 23);
            this.lblUsername.TabIndex = 6;
            this.lblUsername.Text = StringLookup.ResourceStrings.ReadString(3974);
            // 
            // txtUsername
            // 
            this.txtUsername.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txtUsername.Font = new System.Drawing.Font(StringLookup.ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtUsername.Location = new System.Drawing.Point(8, 184);
            this.txtUsername.Name = StringLookup.ResourceStrings.ReadString(3991);
            this.txtUsername.Size = new System.Drawing.Size(509, 23);
            this.txtUsername.TabIndex = 7;
            // 
            // lblPassword
            // 
            this.lblPassword.Font = new System.Drawing.Font(StringLookup.ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPassword.Location = new System.Drawing.Point(8, 216);
            this.lblPassword.Name = StringLookup.ResourceStrings.ReadString(4012);
            this.lblPassword.Size = new System.Drawing.Size(400, 23);
            this.lblPassword.TabIndex = 8;
            this.lblPassword.Text = StringLookup.ResourceStrings.ReadString(4035);
            // 
            // txtPassword
            // 
            this.txtPassword.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txtPassword.Font = new System.Drawing.Font(StringLookup.ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPassword.Location = new System.Drawing.Point(8, 242);
            this.txtPassword.Name = StringLookup.ResourceStrings.ReadString(4052);
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(509, 23);
            this.txtPassword.TabIndex = 9;
            // 
            // lblServiceName
            // 
            this.lblServiceName.Font = new System.Drawing.Font(StringLookup.ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblServiceName.Location = new System.Drawing.Point(8, 12);
            this.lblServiceName.Name = StringLookup.ResourceStrings.ReadString(4073);
            this.lblServiceName.Size = new System.Drawing.Size(509, 23);
            this.lblServiceName.TabIndex = 9;
            this.lblServiceName.Text = StringLookup.ResourceStrings.ReadString(4086);
            this.lblServiceName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtServiceName
            // 
            this.txtServiceName.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txtServiceName.Font = new System.Drawing.Font(StringLookup.ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtServiceName.Location = new System.Drawing.Point(8, 41);
            this.txtServiceName.MaxLength = 70;
            this.txtServiceName.Name = StringLookup.ResourceStrings.ReadString(4117);
            this.txtServiceName.Size = new System.Drawing.Size(509, 23);
            this.txtServiceName.TabIndex = 8;
            // 
            // btnRemove
            // 
            this.btnRemove.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnRemove.Location = new System.Drawing.Point(489, 129);
            this.btnRemove.Name = StringLookup.ResourceStrings.ReadString(4144);
            this.btnRemove.Size = new System.Drawing.Size(28, 23);
            this.btnRemove.TabIndex = 14;
            this.btnRemove.Text = StringLookup.ResourceStrings.ReadString(4201);
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnAdd.Location = new System.Drawing.Point(489, 95);
            this.btnAdd.Name = StringLookup.ResourceStrings.ReadString(4204);
            this.btnAdd.Size = new System.Drawing.Size(28, 21);
            this.btnAdd.TabIndex = 13;
            this.btnAdd.Text = StringLookup.ResourceStrings.ReadString(4255);
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // lblDependencyServices
            // 
            this.lblDependencyServices.Font = new System.Drawing.Font(StringLookup.ResourceStrings.ReadString(3574), 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDependencyServices.Location = new System.Drawing.Point(8, 70);
            this.lblDependencyServices.Name = StringLookup.ResourceStrings.ReadString(4258);
            this.lblDependencyServices.Size = new System.Drawing.Size(509, 23);
            this.lblDependencyServices.TabIndex = 12;
            this.lblDependencyServices.Text = StringLookup.ResourceStrings.ReadString(4271);
            this.lblDependencyServices.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cmbDependencyServices
            // 
            this.cmbDependencyServices.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.cmbDependencyServices.FormattingEnabled = true;
            this.cmbDependencyServices.Location = new System.Drawing.Point(8, 96);
            this.cmbDependencyServices.Name = StringLookup.ResourceStrings.ReadString(4296);
            this.cmbDependencyServices.Size = new System.Drawing.Size(475, 21);
            this.cmbDependencyServices.TabIndex = 11;
            this.cmbDependencyServices.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CmbDependencyServices_KeyDown);
            // 
            // lsbDependencyServices
            // 
            this.lsbDependencyServices.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lsbDependencyServices.FormattingEnabled = true;
            this.lsbDependencyServices.Location = new System.Drawing.Point(8, 129);
            this.lsbDependencyServices.Name = StringLookup.ResourceStrings.ReadString(4339);
            this.lsbDependencyServices.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lsbDependencyServices.Size = new System.Drawing.Size(475, 121);
            this.lsbDependencyServices.TabIndex = 10;
            this.lsbDependencyServices.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lsbDependencyServices_KeyDown);
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.btnSave);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 300);
            this.pnlBottom.Name = StringLookup.ResourceStrings.ReadString(4382);
            this.pnlBottom.Size = new System.Drawing.Size(533, 56);
            this.pnlBottom.TabIndex = 12;
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabDatabase);
            this.tabControl.Controls.Add(this.tabService);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = StringLookup.ResourceStrings.ReadString(4395);
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(533, 300);
            this.tabControl.TabIndex = 13;
            // 
            // tabDatabase
            // 
            this.tabDatabase.Controls.Add(this.lblServer);
            this.tabDatabase.Controls.Add(this.txtServer);
            this.tabDatabase.Controls.Add(this.lblDatabase);
            this.tabDatabase.Controls.Add(this.txtDatabase);
            this.tabDatabase.Controls.Add(this.chkUseWindowsAuth);
            this.tabDatabase.Controls.Add(this.chkAutoCreateDatabase);
            this.tabDatabase.Controls.Add(this.lblUsername);
            this.tabDatabase.Controls.Add(this.txtUsername);
            this.tabDatabase.Controls.Add(this.lblPassword);
            this.tabDatabase.Controls.Add(this.txtPassword);
            this.tabDatabase.Location = new System.Drawing.Point(4, 22);
            this.tabDatabase.Name = StringLookup.ResourceStrings.ReadString(4408);
            this.tabDatabase.Padding = new System.Windows.Forms.Padding(3);
            this.tabDatabase.Size = new System.Drawing.Size(525, 274);
            this.tabDatabase.TabIndex = 0;
            this.tabDatabase.Text = StringLookup.ResourceStrings.ReadString(4427);
            this.tabDatabase.UseVisualStyleBackColor = true;
            // 
            // tabService
            // 
            this.tabService.Controls.Add(this.btnRemove);
            this.tabService.Controls.Add(this.lblServiceName);
            this.tabService.Controls.Add(this.btnAdd);
            this.tabService.Controls.Add(this.txtServiceName);
            this.tabService.Controls.Add(this.lblDependencyServices);
            this.tabService.Controls.Add(this.lsbDependencyServices);
            this.tabService.Controls.Add(this.cmbDependencyServices);
            this.tabService.Location = new System.Drawing.Point(4, 22);
            this.tabService.Name = StringLookup.ResourceStrings.ReadString(4438);
            this.tabService.Padding = new System.Windows.Forms.Padding(3);
            this.tabService.Size = new System.Drawing.Size(525, 274);
            this.tabService.TabIndex = 1;
            this.tabService.Text = StringLookup.ResourceStrings.ReadString(4457);
            this.tabService.UseVisualStyleBackColor = true;
            // 
            // ConfigView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(533, 356);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.pnlBottom);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = StringLookup.ResourceStrings.ReadString(4472);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = StringLookup.ResourceStrings.ReadString(4472);
            this.pnlBottom.ResumeLayout(false);
            this.tabControl.ResumeLayout(false);
            this.tabDatabase.ResumeLayout(false);
            this.tabDatabase.PerformLayout();
            this.tabService.ResumeLayout(false);
            this.tabService.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Label lblServer;
        private System.Windows.Forms.TextBox txtServer;
        private System.Windows.Forms.Label lblDatabase;
        private System.Windows.Forms.TextBox txtDatabase;
        private System.Windows.Forms.CheckBox chkUseWindowsAuth;
        private System.Windows.Forms.CheckBox chkAutoCreateDatabase;
        private System.Windows.Forms.Label lblUsername;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblServiceName;
        private System.Windows.Forms.TextBox txtServiceName;
        private System.Windows.Forms.Label lblDependencyServices;
        private System.Windows.Forms.ComboBox cmbDependencyServices;
        private System.Windows.Forms.ListBox lsbDependencyServices;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Panel pnlBottom;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabDatabase;
        private System.Windows.Forms.TabPage tabService;
    }
}
