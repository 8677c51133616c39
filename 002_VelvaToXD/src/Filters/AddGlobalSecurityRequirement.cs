using Swashbuckle.Swagger;
using System.Security.Principal;

namespace VelvaTo.XD.Filters
{
    /// <summary>
    /// When using Filters, ASP.NET needs you to use the [AllowAnonymous] attribute on methods could be accessed without login. 
    /// This class does just that for you. 
    /// https://stackoverflow.com/questions/37283366/swagger-asynchronous-authentication/51076124#51076124
    /// </summary>
    public class AddGlobalSecurityRequirement : IDocumentFilter
    {
        /// <summary>
        /// Sets document-wide security: any one of the three entries satisfies a call. The last
        /// entry needs both Cloudflare Access headers together. Empty scope arrays mean no scopes
        /// are required.
        /// </summary>
        public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, System.Web.Http.Description.IApiExplorer apiExplorer)
        {
            swaggerDoc.security = new System.Collections.Generic.List<System.Collections.Generic.IDictionary<string, System.Collections.Generic.IEnumerable<string>>>
            {
                new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>
                {
                    { "x-api-key", new string[] { }}
                },
                new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>
                {
                    { "Authorization", new string[] { }}
                },
                new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>
                {
                    { "CF-Access-Client-Id", new string[] { }},
                    { "CF-Access-Client-Secret", new string[] { }}
                }
            };
        }
    }
}
