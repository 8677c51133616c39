using System;
using System.Windows.Forms;

namespace VelvaTo.XD.CustomAttributes
{
    /// <summary>
    /// Set the representation of a column in a <see cref="DataGridView"/>
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class DataGridViewContentAlignmentAttribute : Attribute
    {
        /// <summary>
        /// Cell alignment for the column shown for the marked property. Only one is allowed per
        /// property, and overrides do not inherit it.
        /// </summary>
        public DataGridViewContentAlignment DataGridViewContentAlignment { get; }

        public DataGridViewContentAlignmentAttribute(DataGridViewContentAlignment dataGridViewContentAlignment)
        {
            this.DataGridViewContentAlignment = dataGridViewContentAlignment;
        }
    }
}
