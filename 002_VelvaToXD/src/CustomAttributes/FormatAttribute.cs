using System;
using System.Globalization;
using System.Windows.Forms;

namespace VelvaTo.XD.CustomAttributes
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class FormatAttribute : Attribute
    {
        public string Format { get; }

        public FormatAttribute(string format)
        {
            // The currency symbol comes from the culture that is current when the attribute
            // instance is created.
            this.Format = "#,0.0000 " + CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
        }
    }
}
