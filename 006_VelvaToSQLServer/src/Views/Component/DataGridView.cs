/*
 * Extends the WinForms grid with per-column rules keyed by column name. After each data binding,
 * the hide, read-only and bold lists are applied to the columns. While editing, the numeric lists
 * decide whether a cell's text is accepted, parsed with CustomFormatInfo or else the current
 * culture. A hidden button owned by the grid sits in the top-left corner and takes the column
 * header height, and clicks on button columns go to one settable handler. The layout properties
 * only record what callers pass to SetDataGridViewSettings.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using CustomDataGridView.Lib.Models;
using VelvaTo.SQLServer.Models;

namespace VelvaTo.SQLServer.Views.Component
{
    /// <summary>
    /// The app's grid: named columns are hidden, bolded, locked or held to numeric input, a button
    /// can sit in the top-left header cell, and a saved layout can be applied.
    /// </summary>
    public class DataGridView : System.Windows.Forms.DataGridView
    {
        /// <summary>
        /// Added to the grid's own Controls at its default location of 0,0, the top-left header
        /// cell, and hidden until TopLeftButtonVisible is set.
        /// </summary>
        private readonly Button topLeftButton = new Button { Visible = false };

        public DataGridView(IContainer container)
        {
            // A null container is allowed; otherwise the container disposes the grid along with
            // itself.
            container?.Add(this);
            Controls.Add(topLeftButton);
        }

        public bool ChangeColumnTypesToCustom { get; set; }
        public List<string> ColumnsNotAvailable { get; set; }
        public List<string> ColumnsToBold { get; set; }
        public List<string> ColumnsToHide { get; set; }
        public List<string> ColumnsToValidateOnlyCurrency { get; set; }
        public List<string> ColumnsToValidateOnlyNumber { get; set; }
        public List<string> ColumnsToValidateOnlyPercentage { get; set; }
        public NumberFormatInfo CustomFormatInfo { get; set; }
        /// <summary>Runs when a cell of a button column is clicked.</summary>
        public DataGridViewCellEventHandler DataGridViewColumnButtonEvents { get; set; }
        public DataGridViewConfiguration DefaultDataGridViewConfiguration { get; set; }
        public DataGridViewConfiguration DefaultDataGridViewConfigurationDetail { get; set; }
        public DataGridViewSettings DefaultDataGridViewSettings { get; set; }
        public string DefaultDataGridViewSettingsJSON { get; set; }
        public bool EnableRowDetails { get; set; }
        public string InputValue { get; set; }
        public short WorkstationID { get; set; }

        /// <summary>The layout last applied, and whether it was the default one.</summary>
        public DataGridViewConfiguration DataGridViewConfiguration { get; private set; }
        public bool IsDefaultDataGridViewConfiguration { get; private set; }

        public Color TopLeftButtonBackColor { get => topLeftButton.BackColor; set => topLeftButton.BackColor = value; }
        public FlatStyle TopLeftButtonFlatStyle { get => topLeftButton.FlatStyle; set => topLeftButton.FlatStyle = value; }
        public Image TopLeftButtonImage { get => topLeftButton.Image; set => topLeftButton.Image = value; }
        public bool TopLeftButtonVisible { get => topLeftButton.Visible; set => topLeftButton.Visible = value; }
        public int TopLeftButtonWidth { get => topLeftButton.Width; set => topLeftButton.Width = value; }

        public void SetDataGridViewSettings(DataGridViewConfiguration dataGridViewConfiguration, bool isDefault)
        {
            // Only records the layout; no column is changed here.
            DataGridViewConfiguration = dataGridViewConfiguration;
            IsDefaultDataGridViewConfiguration = isDefault;
        }

        protected override void OnDataBindingComplete(DataGridViewBindingCompleteEventArgs e)
        {
            base.OnDataBindingComplete(e);
            foreach (System.Windows.Forms.DataGridViewColumn column in Columns)
            {
                // A null list is skipped, because null == true is false.
                if (ColumnsToHide?.Contains(column.Name) == true) column.Visible = false;
                if (ColumnsNotAvailable?.Contains(column.Name) == true) column.ReadOnly = true;
                // The bold font is built from the grid's current Font, so each binding creates a
                // new one.
                if (ColumnsToBold?.Contains(column.Name) == true) column.DefaultCellStyle.Font = new Font(Font, FontStyle.Bold);
            }
            // Resized on every binding so the button matches the current header height.
            topLeftButton.Height = ColumnHeadersHeight;
        }

        protected override void OnCellContentClick(DataGridViewCellEventArgs e)
        {
            base.OnCellContentClick(e);
            // Row-header clicks come with ColumnIndex -1, which would make Columns[] throw; the
            // handler gets this grid as sender.
            if (e.ColumnIndex >= 0 && Columns[e.ColumnIndex] is DataGridViewButtonColumn) DataGridViewColumnButtonEvents?.Invoke(this, e);
        }

        /// <summary>
        /// Refuses a value that is not a number, a currency amount or a percentage in the
        /// columns listed for it.
        /// </summary>
        protected override void OnCellValidating(DataGridViewCellValidatingEventArgs e)
        {
            base.OnCellValidating(e);
            var name = Columns[e.ColumnIndex].Name;
            var text = e.FormattedValue?.ToString() ?? string.Empty;
            var format = CustomFormatInfo ?? NumberFormatInfo.CurrentInfo;
            // Empty text is always accepted, even in the numeric columns.
            if (text.Length == 0) return;
            // A name found in several lists is checked only by the first match: number, then
            // currency, then percentage. With an invariant format, "1,234.50" passes, while
            // "12.5%" passes only as a percentage, since the symbol is stripped before parsing.
            // Setting Cancel keeps the user in the cell.
            if (ColumnsToValidateOnlyNumber?.Contains(name) == true) e.Cancel = !decimal.TryParse(text, NumberStyles.Number, format, out _);
            else if (ColumnsToValidateOnlyCurrency?.Contains(name) == true) e.Cancel = !decimal.TryParse(text, NumberStyles.Currency, format, out _);
            else if (ColumnsToValidateOnlyPercentage?.Contains(name) == true) e.Cancel = !decimal.TryParse(text.Replace(format.PercentSymbol, string.Empty), NumberStyles.Number, format, out _);
        }
    }
}
