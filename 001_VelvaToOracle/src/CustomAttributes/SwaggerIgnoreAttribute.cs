/*
 * Marker attribute with no data, valid only on parameters.
 */
using System;

namespace VelvaTo.Oracle.CustomAttributes
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class SwaggerIgnoreAttribute : Attribute { }
}
