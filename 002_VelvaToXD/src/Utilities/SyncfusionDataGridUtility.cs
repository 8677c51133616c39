/*
 * Applies shared defaults to a Syncfusion SfDataGrid or a WinForms DataGridView. Columns are not
 * generated from the data source and are sized to fill the grid width.
 */
using Syncfusion.WinForms.DataGrid;
using Syncfusion.WinForms.DataGrid.Enums;
using System.Windows.Forms;

namespace VelvaTo.XD.Utilities
{
    public class SyncfusionDataGridUtility
    {
        public static void SetDataGridSettings(SfDataGrid grid)
        {
            // With auto-generation off, callers must define columns themselves or nothing is
            // shown.
            grid.AutoGenerateColumns = false;
            grid.AllowSorting = true;
            grid.AllowFiltering = true;
            grid.AllowResizingColumns = true;
            grid.AutoGenerateRelations = false;
            grid.AutoSizeColumnsMode = AutoSizeColumnsMode.Fill;
            // The Syncfusion grid also gets sorting, filtering, column resizing and both scroll
            // bars.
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
