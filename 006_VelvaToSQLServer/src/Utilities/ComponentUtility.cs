using System.Windows.Forms;

namespace VelvaTo.SQLServer.Utilities
{
    public class ComponentUtility
    {
        /// <summary>
        /// To auto-complete combo-box custom data
        /// </summary>
        /// <param name="comboBox">combobox to config</param>
        /// <param name="valueMember">ValueMember property</param>
        /// <param name="displayMember">DisplayMember property</param>
        /// <param name="dataSource">DataSource property</param>
        /// <param name="values">values for the auto-complete custom source</param>
        public static void ConfigComboBoxAutoComplete(ComboBox comboBox, string valueMember, string displayMember, object dataSource, string[] values)
        {
            comboBox.ValueMember = valueMember;

            comboBox.DisplayMember = displayMember;

            // ValueMember and DisplayMember are set before DataSource so the binding picks up both
            // members when the list is attached.
            comboBox.DataSource = dataSource;

            comboBox.AutoCompleteCustomSource = new AutoCompleteStringCollection();

            // AddRange throws when values is null.
            comboBox.AutoCompleteCustomSource.AddRange(values);

            // Auto-complete on typed text needs an editable style; DropDownList would not let the
            // user type freely.
            comboBox.DropDownStyle = ComboBoxStyle.DropDown;

            comboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;

            // Suggestions come only from values, not from the bound data source, so the two lists
            // must be kept consistent by the caller.
            comboBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
        }
    }
}
