namespace VelvaTo.SQLServer.Utilities.UserControls {
    partial class Loader {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.LoadingLabel = new System.Windows.Forms.Label();
            this.LoadingTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // LoadingLabel
            // 
            this.LoadingLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LoadingLabel.Location = new System.Drawing.Point(0, 0);
            this.LoadingLabel.Name = "LoadingLabel";
            this.LoadingLabel.Size = new System.Drawing.Size(693, 328);
            this.LoadingLabel.TabIndex = 0;
            this.LoadingLabel.Text = "Loading";
            this.LoadingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LoadingTimer
            // 
            this.LoadingTimer.Interval = 1000;
            // 
            // Loader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.LoadingLabel);
            this.Name = "Loader";
            this.Size = new System.Drawing.Size(693, 328);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label LoadingLabel;
        private System.Windows.Forms.Timer LoadingTimer;
    }
}
