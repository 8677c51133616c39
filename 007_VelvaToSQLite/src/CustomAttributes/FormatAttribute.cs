/*
 * Property attribute holding a format string given at construction; it is not inherited and may
 * appear once per property.
 */
using System;

namespace VelvaTo.SQLite.CustomAttributes
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class FormatAttribute : System.Attribute
    {
        public FormatAttribute(string format)
        {
            Format = format;
        }

        public string Format { get; }
    }
}
