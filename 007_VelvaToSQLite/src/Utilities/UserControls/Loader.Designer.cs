namespace VelvaTo.SQLite.Utilities.UserControls
{
    partial class Loader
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
            this.components = new System.ComponentModel.Container();
            this.label = new System.Windows.Forms.Label();
            this.timerInterval = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // label
            // 
            this.label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label.Location = new System.Drawing.Point(0, 0);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(693, 328);
            this.label.TabIndex = 0;
            this.label.Text = "Loading";
            this.label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timerInterval
            // 
            this.timerInterval.Interval = 1000;
            // 
            // Loader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label);
            this.Name = "Loader";
            this.Size = new System.Drawing.Size(693, 328);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label label;
        private System.Windows.Forms.Timer timerInterval;
    }
}
