using System;

namespace VelvaTo.XD.CustomAttributes
{
    /// <summary>
    /// Inform that the request body must be ignore in the Swagger representation of the request body
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class SwaggerIgnoreAttribute : Attribute { }
}
