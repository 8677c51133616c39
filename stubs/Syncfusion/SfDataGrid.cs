// Stand-in for Syncfusion's WinForms SfDataGrid: a plain control holding the grid options the callers set,
// with a scrollable table area whose scroll bars they position and show.
using System.Windows.Forms;
using Syncfusion.WinForms.DataGrid.Enums;

namespace Syncfusion.WinForms.DataGrid
{
    public class SfDataGrid : Control
    {
        public SfDataGrid()
        {
            TableControl = new TableControl { Dock = DockStyle.Fill };
            Controls.Add(TableControl);
        }

        public bool AutoGenerateColumns { get; set; } = true;
        public bool AllowSorting { get; set; }
        public bool AllowFiltering { get; set; }
        public bool AllowResizingColumns { get; set; }
        public bool AutoGenerateRelations { get; set; }
        public AutoSizeColumnsMode AutoSizeColumnsMode { get; set; }
        public TableControl TableControl { get; }
    }

    public class TableControl : ScrollableControl
    {
        public bool HorizontalScrollBarVisible
        {
            get => HorizontalScroll.Visible;
            set => HorizontalScroll.Visible = value;
        }

        public bool VerticalScrollBarVisible
        {
            get => VerticalScroll.Visible;
            set => VerticalScroll.Visible = value;
        }
    }
}

namespace Syncfusion.WinForms.DataGrid.Enums
{
    public enum AutoSizeColumnsMode
    {
        Fill,
        LastColumnFill,
        AllCellsWithLastColumnFill
    }
}
