using System.Collections.Generic;
using System.Web.Http.Description;
using Swashbuckle.Swagger;

namespace VelvaTo.SQLServer.Filters
{
    /// <summary>
    /// Document filter that declares the API key and bearer schemes as global security requirements for every
    /// operation.
    /// </summary>
    public class AddGlobalSecurityRequirement : IDocumentFilter
    {
        public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer)
        {
            // Each dictionary is an alternative. Either scheme alone satisfies the requirement,
            // and so does both together.
            swaggerDoc.security = new List<IDictionary<string, IEnumerable<string>>>
            {
                new Dictionary<string, IEnumerable<string>>{{ SwaggerConfig._XApiKey, new string[] { } }},
                new Dictionary<string, IEnumerable<string>>{{ SwaggerConfig._Authorization, new string[] { } }},
                new Dictionary<string, IEnumerable<string>>{{ SwaggerConfig._XApiKey, new string[] { } }, {SwaggerConfig._Authorization, new string[] { } }}
            };
        }
    }
}
