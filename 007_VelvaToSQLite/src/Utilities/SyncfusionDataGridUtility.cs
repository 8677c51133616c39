/*
 * Applies one shared set of grid settings, with one overload for the Syncfusion SfDataGrid and one
 * for the WinForms DataGridView. Both turn off automatic column generation, so callers must define
 * the columns themselves, and both stretch columns to fill the grid width.
 */
using Syncfusion.WinForms.DataGrid;
using System.Windows.Forms;

namespace VelvaTo.SQLite.Utilities
{
    public class SyncfusionDataGridUtility
    {
        public static void SetDataGridSettings(Syncfusion.WinForms.DataGrid.SfDataGrid grid)
        {
            grid.AutoGenerateColumns = false;
            grid.AllowSorting = true;
            grid.AllowFiltering = true;
            grid.AllowResizingColumns = true;
            grid.AutoGenerateRelations = false;
            grid.AutoSizeColumnsMode = Syncfusion.WinForms.DataGrid.Enums.AutoSizeColumnsMode.Fill;
            // Only the SfDataGrid overload sets both scroll positions to 1 and forces both
            // scrollbars visible.
            grid.TableControl.HorizontalScroll.Value = 1; 
            grid.TableControl.HorizontalScrollBarVisible = true; 

            grid.TableControl.VerticalScroll.Value = 1;
            grid.TableControl.VerticalScrollBarVisible = true;
        }

        public static void SetDataGridSettings(DataGridView grid)
        {
            grid.AutoGenerateColumns = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        }
    }
}
