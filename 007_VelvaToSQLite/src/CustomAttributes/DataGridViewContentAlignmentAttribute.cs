/*
 * Property attribute carrying a WinForms DataGridView cell alignment, set once through the
 * constructor and exposed read-only; it is not inherited and may appear once per property.
 */
using System;
using System.Windows.Forms;

namespace VelvaTo.SQLite.CustomAttributes
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class DataGridViewContentAlignmentAttribute : System.Attribute
    {
        public DataGridViewContentAlignmentAttribute(DataGridViewContentAlignment dataGridViewContentAlignment)
        {
            DataGridViewContentAlignment = dataGridViewContentAlignment;
        }

        public DataGridViewContentAlignment DataGridViewContentAlignment { get; }
    }
}
