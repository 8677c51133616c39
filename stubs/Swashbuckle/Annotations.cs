// Stands in for Swashbuckle.Swagger.Annotations (Swashbuckle.Core): attributes the document generator reads from actions.
using System;
using System.Net;

namespace Swashbuckle.Swagger.Annotations
{
    /// <summary>Sets the operation's operationId instead of "{Controller}_{Action}".</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class SwaggerOperationAttribute : Attribute
    {
        public SwaggerOperationAttribute(string operationId = null)
        {
            OperationId = operationId;
        }

        public string OperationId { get; set; }
    }

    /// <summary>Adds a response (status, description, body type) to the operation.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerResponseAttribute : Attribute
    {
        public SwaggerResponseAttribute(HttpStatusCode statusCode, string description = null, Type type = null)
        {
            StatusCode = (int)statusCode;
            Description = description;
            Type = type;
        }

        public int StatusCode { get; }
        public string Description { get; }
        public Type Type { get; }
    }

    /// <summary>Runs an IOperationFilter on this action's operation only.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerOperationFilterAttribute : Attribute
    {
        public SwaggerOperationFilterAttribute(Type filterType)
        {
            FilterType = filterType;
        }

        public Type FilterType { get; }
    }
}
