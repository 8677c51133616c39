using System;
using System.Windows.Forms;

namespace VelvaTo.XD.CustomAttributes
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class FormatAttribute : Attribute
    {
        public string Format { get; }

        public FormatAttribute(string format)
        {
            // The format string is stored as given when the attribute
            // instance is created.
            this.Format = format;
        }
    }
}
