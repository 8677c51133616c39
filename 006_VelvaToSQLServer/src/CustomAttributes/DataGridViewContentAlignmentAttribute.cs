/*
 * Property-only attribute that carries a DataGridView cell alignment, readable through its
 * get-only property.
 */
using System;
using System.Windows.Forms;

namespace VelvaTo.SQLServer.CustomAttributes {
    /// <summary>
    /// Not inherited, and allowed only once per property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class DataGridViewContentAlignmentAttribute : Attribute {
        public DataGridViewContentAlignmentAttribute(DataGridViewContentAlignment dataGridViewContentAlignment) {
            DataGridViewContentAlignment = dataGridViewContentAlignment;
        }

        public DataGridViewContentAlignment DataGridViewContentAlignment { get; }
    }
}
