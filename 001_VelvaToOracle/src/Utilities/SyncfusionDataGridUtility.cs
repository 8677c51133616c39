/*
 * Applies shared display settings to Syncfusion SfDataGrid and WinForms DataGridView grids. Column
 * auto-generation is turned off in both, so callers must define the columns themselves.
 */
using Syncfusion.WinForms.DataGrid;
using Syncfusion.WinForms.DataGrid.Enums;
using Syncfusion.WinForms.GridCommon.ScrollAxis;
using System.Windows.Forms;

namespace VelvaTo.Oracle.Utilities
{
    public class SyncfusionDataGridUtility
    {
        /// <summary>
        /// Sorting, filtering and column resizing are enabled. The last column stretches to fill
        /// the remaining width, and both scrollbars are made visible with their positions set to 1.
        /// </summary>
        public static void SetDataGridSettings(SfDataGrid grid)
        {
            //Data Grid
            grid.AutoGenerateColumns = false;
            grid.AllowSorting = true;
            grid.AllowFiltering = true;
            grid.AllowResizingColumns = true;
            grid.AutoGenerateRelations = false;
            grid.AutoSizeColumnsMode = AutoSizeColumnsMode.LastColumnFill;

            //Grid Scrolls
            grid.TableControl.HorizontalScroll.Value = 1;
            grid.TableControl.HorizontalScrollBarVisible = true;
            grid.TableControl.VerticalScroll.Value = 1;
            grid.TableControl.VerticalScrollBarVisible = true;
        }
        
        /// <summary>
        /// Columns stretch to fill the grid width, shared in proportion to their fill weights.
        /// </summary>
        public static void SetDataGridSettings(DataGridView grid)
        {
            //Data Grid
            grid.AutoGenerateColumns = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        }
    }
}
