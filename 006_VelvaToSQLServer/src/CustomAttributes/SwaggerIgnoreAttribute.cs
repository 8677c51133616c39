/*
 * Member-less marker attribute that can be applied only to parameters.
 */
using System;

namespace VelvaTo.SQLServer.CustomAttributes {
    [AttributeUsage(AttributeTargets.Parameter)]
    public class SwaggerIgnoreAttribute : Attribute {
    }
}
