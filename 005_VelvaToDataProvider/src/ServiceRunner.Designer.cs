namespace VelvaTo.DataProvider
{
    partial class ServiceRunner
    {
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
        }
    }
}
