/*
 * Binds a ComboBox to a data source and makes it an editable drop-down whose suggestions come from
 * a separate string list.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace VelvaTo.XD.Utilities
{
    public class ComponentUtility
    {
        public static void ConfigComboBoxAutoComplete(ComboBox comboBox, string valueMember, string displayMember, object dataSource, string[] values)
        {
            comboBox.ValueMember = valueMember;
            comboBox.DisplayMember = displayMember;
            comboBox.DataSource = dataSource;

            // A fresh collection replaces earlier suggestions, so repeated calls do not pile up
            // values.
            comboBox.AutoCompleteCustomSource = new AutoCompleteStringCollection();
            comboBox.AutoCompleteCustomSource.AddRange(values);
            comboBox.DropDownStyle = ComboBoxStyle.DropDown;
            comboBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            comboBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
        }
    }
}
