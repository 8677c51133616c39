/*
 * Marker attribute for method parameters that carries no data.
 */
using System;

namespace VelvaTo.SQLite.CustomAttributes
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class SwaggerIgnoreAttribute : System.Attribute
    {
        public SwaggerIgnoreAttribute()
        {
        }
    }
}
