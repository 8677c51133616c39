/*
 * Attribute that tags a property with a read-only format string. At most one per property, and it
 * is not inherited.
 */
using System;

namespace VelvaTo.Oracle.CustomAttributes
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class FormatAttribute : Attribute
    {
        public FormatAttribute(string format)
        {
            Format = format;
        }

        public string Format { get; }
    }
}
