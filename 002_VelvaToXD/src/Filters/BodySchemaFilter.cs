/*
 * Swagger operation filter that replaces the body parameter's schema with the types listed on the
 * action's BodySchema attribute, registering each type in the schema registry.
 */
using System.Linq;
using System.Web.Http.Description;
using VelvaTo.Core.CustomAttributes;
using Swashbuckle.Swagger;

namespace VelvaTo.XD.Filters
{
    public class BodySchemaFilter : IOperationFilter
    {
        public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription)
        {
            var attribute = apiDescription.ActionDescriptor
                .GetCustomAttributes<BodySchemaAttribute>()
                .FirstOrDefault();

            if (attribute == null) return;

            var bodyParameters = operation.parameters?.FirstOrDefault(p => p.@in == "body");
            if (bodyParameters == null) return;

            var schemas = attribute.Types.Select(schemaRegistry.GetOrRegister).ToList();

            // A single type is used directly and several types are combined with allOf. IsArray
            // then wraps the result as an array of that schema.
            var schema = schemas.Count == 1
                ? schemas[0]
                : new Schema { allOf = schemas };

            if (attribute.IsArray)
            {
                schema = new Schema
                {
                    type = "array",
                    items = schema
                };
            }

            bodyParameters.schema = schema;
        }
    }
}
