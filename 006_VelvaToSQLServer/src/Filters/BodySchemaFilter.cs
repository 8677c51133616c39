/*
 * Replaces the body parameter's Swagger schema with the types listed on an action's
 * BodySchemaAttribute. Actions without that attribute or without a body parameter are left alone.
 * A single type is used directly, several types are joined with allOf, and IsArray wraps the
 * result as the items of an array.
 */
using System.Linq;
using VelvaTo.Core.CustomAttributes;
using Swashbuckle.Swagger;

namespace VelvaTo.SQLServer.Filters
{
    public class BodySchemaFilter : IOperationFilter
    {
        public void Apply(Operation operation, SchemaRegistry schemaRegistry, System.Web.Http.Description.ApiDescription apiDescription)
        {
            var filter = apiDescription.ActionDescriptor.GetCustomAttributes<BodySchemaAttribute>().FirstOrDefault();
            if (filter is null)
                return;

            var parameters = operation.parameters?.FirstOrDefault(x => x.@in == "body");
            if (parameters is null)
                return;

            var schemas = filter.Types.Select(schemaRegistry.GetOrRegister).ToList();
            var schema = schemas.Count == 1 ? schemas[0] : new Schema { allOf = schemas };

            if (filter.IsArray)
                schema = new Schema { type = "array", items = schema };

            parameters.schema = schema;
        }
    }
}
