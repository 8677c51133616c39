/*
 * Swagger operation filter that removes from the generated operation each parameter whose
 * descriptor carries SwaggerIgnoreAttribute.
 */
using Swashbuckle.Swagger;
using System.Linq;
using System.Web.Http.Description;
using VelvaTo.XD.CustomAttributes;



namespace VelvaTo.XD.Filters
{
    public class SwaggerIgnoreFilter : IOperationFilter
    {
        public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription)
        {
            if (operation.parameters == null) return;

            // Iterate through the parameters of the API description
            foreach (var parameterName in apiDescription.ParameterDescriptions
                .Where(p => p.ParameterDescriptor != null && p.ParameterDescriptor.GetCustomAttributes<SwaggerIgnoreAttribute>().Any())
                .Select(p => p.Name)
                .ToList())
            {
                // Parameters are matched by name between the API description and the Swagger
                // operation. Only the first parameter with that name is removed, and names with no
                // Swagger counterpart are ignored.
                var parameter = operation.parameters.FirstOrDefault(p => p.name == parameterName);
                if (parameter != null)
                {
                    operation.parameters.Remove(parameter);
                }
            }
        }
    }
}
