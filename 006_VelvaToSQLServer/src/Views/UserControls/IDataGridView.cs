namespace VelvaTo.SQLServer.Views.UserControls
{
    /// <summary>
    /// A user control that hosts a grid, so the designer's column editor can edit that grid.
    /// </summary>
    public interface IDataGridView
    {
        System.Windows.Forms.DataGridView DataGridView { get; }
    }
}
