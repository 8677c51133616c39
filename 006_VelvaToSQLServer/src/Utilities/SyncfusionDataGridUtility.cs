/*
 * Applies one shared setup to Syncfusion and WinForms grids: manual columns and fill sizing, plus
 * sorting, filtering, resizing and visible scroll bars for the Syncfusion grid.
 */
using Syncfusion.WinForms.Controls;
using Syncfusion.WinForms.DataGrid;
using Syncfusion.WinForms.DataGrid.Enums;
using System.Windows.Forms;

namespace VelvaTo.SQLServer.Utilities {
    public class SyncfusionDataGridUtility {
        /// <summary>
        /// Sets Sfdatagrid to our formatting
        /// </summary>
        public static void SetDataGridSettings(SfDataGrid grid) {
            // Columns are not generated from the data source, so callers must define them before
            // binding.
            grid.AutoGenerateColumns = false;
            grid.AllowSorting = true;
            grid.AllowFiltering = true;
            grid.AllowResizingColumns = true;
            grid.AutoGenerateRelations = false;
            grid.AutoSizeColumnsMode = AutoSizeColumnsMode.Fill;
            grid.TableControl.HorizontalScroll.Value = 1;
            grid.TableControl.HorizontalScrollBarVisible = true;
            grid.TableControl.VerticalScroll.Value = 1;
            grid.TableControl.VerticalScrollBarVisible = true;
        }
        /// <summary>
        /// The WinForms overload sets only column generation and fill sizing.
        /// </summary>
        public static void SetDataGridSettings(DataGridView grid) {
            grid.AutoGenerateColumns = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        }

    }
}
