/*
 * Swashbuckle operation filter that hides action parameters marked with SwaggerIgnoreAttribute
 * from the generated Swagger document.
 */
using System.Linq;
using Swashbuckle.Swagger;
using System.Web.Http.Description;
using VelvaTo.SQLServer.CustomAttributes;

namespace VelvaTo.SQLServer.Filters;
public class SwaggerIgnoreFilter : IOperationFilter {
    public void Apply(Operation operation, SchemaRegistry schemaRegistry,
        ApiDescription apiDescription) {
        if (operation.parameters == null) {
            return;
        }

        var parameters = apiDescription.ParameterDescriptions;
        // Marked parameters are collected by name from the API description, then matched by name
        // against the operation's parameter list; names with no matching document parameter are
        // skipped.
        var parametersToRemove = parameters.Where(
            parameter => parameter.ParameterDescriptor != null &&
                         parameter.ParameterDescriptor.GetCustomAttributes<SwaggerIgnoreAttribute>().Any()
        ).Select(elem => elem.Name).ToList();

        foreach (var parameter in parametersToRemove) {
            var parameterToRemove = operation.parameters.FirstOrDefault(param => param.name == parameter);
            if (parameterToRemove is not null) {
                operation.parameters.Remove(parameterToRemove);
            }
        }
    }
}
