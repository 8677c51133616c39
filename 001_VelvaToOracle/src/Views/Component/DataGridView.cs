using System.Windows.Forms;
using CustomDataGridView.Lib.Models;

namespace VelvaTo.Oracle.Views.Component
{
    /// <summary>
    /// The app's grid: it holds a default layout and the layout last applied; applying one can lock
    /// the grid's check box columns.
    /// </summary>
    public class DataGridView : System.Windows.Forms.DataGridView
    {
        public DataGridViewConfiguration DefaultDataGridViewConfiguration { get; set; }

        public DataGridViewConfiguration DataGridViewConfiguration { get; private set; }

        public void SetDataGridViewSettings(DataGridViewConfiguration dataGridViewConfiguration, bool disableManagementCheckboxes)
        {
            DataGridViewConfiguration = dataGridViewConfiguration;
            foreach (DataGridViewColumn column in Columns)
            {
                if (column is DataGridViewCheckBoxColumn) column.ReadOnly = disableManagementCheckboxes;
            }
        }
    }
}
