/*
 * Configures Swagger document generation and its UI on a Web API HttpConfiguration, and can also
 * produce the Swagger JSON without a live host. Register sets the root URL, version title, four
 * header-based API key schemes, XML comment sources and the operation and document filters.
 * ExportDocument builds a fresh configuration, runs Register on it, maps routes, and fetches the
 * v1 document in memory through an HttpServer-backed HttpClient. The root URL prefers forwarded
 * headers over the request URI, and two helpers locate the XML documentation files next to their
 * assemblies.
 */
using Api.Swagger;
using VelvaTo.Core.CustomAttributes;
using VelvaTo.SQLServer.Filters;
using VelvaTo.SQLServer.Interfaces;
using VelvaTo.SQLServer.Utilities;
using Swashbuckle.Application;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Web;
using System.Web.Http;
using System.Web.Http.Dispatcher;

namespace VelvaTo.SQLServer
{
    public class SwaggerConfig
    {
        /// <summary>
        /// Header names and location for the security schemes; Register repeats these same values
        /// as literals.
        /// </summary>
        public const string _XApiKey = "x-api-key";
        public const string _Authorization = "Authorization";
        public const string _CfAccessClientId = "CF-Access-Client-Id";
        public const string _CfAccessClientSecret = "CF-Access-Client-Secret";
        public const string _Header = "header";
        
        
        public static void Register(HttpConfiguration config, ISmartApp smartApp)
        {
            config.EnableSwagger(c =>
                {
                    c.RootUrl(req => GetRootUrlFromRequest(req));
                    // A null app name becomes an empty title.
                    c.SingleApiVersion("v1", smartApp._appName ?? "");

                    c.PrettyPrint();

                    c.ApiKey("x-api-key")
                        .Description("API Key Authentication")
                        .Name("x-api-key")
                        .In("header");

                    c.ApiKey("Authorization")
                       .Description("Bearer Token Authentication")
                       .Name("Authorization")
                       .In("header");

                    c.ApiKey("CF-Access-Client-Id")
                       .Description("CF-Access-Client-Id Authentication")
                       .Name("CF-Access-Client-Id")
                       .In("header");

                    c.ApiKey("CF-Access-Client-Secret")
                       .Description("CF-Access-Client-Secret Authentication")
                       .Name("CF-Access-Client-Secret")
                       .In("header");

                    
                    // The executing assembly's XML file is always added, while the framework one
                    // below is added only if the file exists.
                    c.IncludeXmlComments(GetXmlCommentsPath());
                    var fwXml = GetFrameworkXmlCommentsPath();
                    if (File.Exists(fwXml)) c.IncludeXmlComments(fwXml);
                    c.UseFullTypeNameInSchemaIds();

                    // Passing false keeps enum member names as declared instead of camel-casing
                    // them.
                    c.DescribeAllEnumsAsStrings(false);

                    c.OperationFilter<SaftOperationFilter>();
                    
                    c.OperationFilter<SwaggerIgnoreFilter>();
                    
                    c.OperationFilter<BodySchemaFilter>();
                                       
                    c.DocumentFilter<AddGlobalSecurityRequirement>();
                    c.DocumentFilter<LicenseDocumentFilter>();


                })
               .EnableSwaggerUi(c => c.EnableApiKeySupport("x-api-key", "header"));
        }
        
        public static string ExportDocument(ISmartApp smartApp)
        {
            // This is a static setting, so it stays true for any later document generation in the
            // process; nothing here resets it.
            LicenseDocumentFilter.AnnotateLicenses = true;

            var httpConfiguration = new HttpConfiguration();
            Register(httpConfiguration, smartApp);
            // The export answers with a single JSON formatter.
            httpConfiguration.Formatters.Clear();
            httpConfiguration.Formatters.Add(new JsonMediaTypeFormatter());
            // Controller discovery goes through a resolver built from the smartApp's assembly.
            httpConfiguration.Services.Replace(typeof(IAssembliesResolver), new SiblingAssemblyExclusionResolver(smartApp.GetType().Assembly));
            httpConfiguration.MapHttpAttributeRoutes();

            httpConfiguration.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional } );

            httpConfiguration.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            // Must follow all route and service setup, because the configuration is frozen before
            // the server handles the request.
            httpConfiguration.EnsureInitialized();

            using (var server = new HttpServer(httpConfiguration))
            using (var client = new HttpClient(server))
            {
                var response = client.GetAsync("https://localhost/swagger/docs/v1").GetAwaiter().GetResult();
                var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                // A failed request throws with the status code and response body instead of
                // returning an error page as the document.
                if (!response.IsSuccessStatusCode) throw new InvalidOperationException($"Request for swagger JSON document failed with status code {(int)response.StatusCode}:\n{content}");
                return content;
            }
        }

        private static string GetRootUrlFromRequest(HttpRequestMessage request)
        {
            var scheme =
                TryGetSingleHeaderValueFirst(request, "X-Forwarded-Proto") ?? request.RequestUri.Scheme;
            var host =
                TryGetSingleHeaderValueFirst(request, "X-Forwarded-Host") ?? request.RequestUri.Host;
            var port =
                TryGetSingleHeaderValueFirst(request, "X-Forwarded-Port")
                ??
                (request.RequestUri.IsDefaultPort || (scheme == Uri.UriSchemeHttps && request.RequestUri.Port == 443) || (scheme == Uri.UriSchemeHttp && request.RequestUri.Port == 80) ? null : request.RequestUri.Port.ToString(CultureInfo.InvariantCulture));
            // A forwarded port that equals the scheme's default is dropped as well.
            if ((scheme == Uri.UriSchemeHttps && port == "443") || (scheme == Uri.UriSchemeHttp && port == "80")) port = null;
            // Trimming the trailing slash turns a root of "/" into an empty string, so no slash is
            // appended.
            var pathBase = request.GetConfiguration().VirtualPathRoot.TrimEnd('/');
            return port == null ? $"{scheme}://{host}{pathBase}" : $"{scheme}://{host}:{port}{pathBase}";
        }

        private static string TryGetSingleHeaderValueFirst(HttpRequestMessage request, string headerName)
        {
            if (!request.Headers.TryGetValues(headerName, out var values)) return null;

            // Only the first header value is read, and within it only the first comma-separated
            // entry, trimmed; an empty result gives null so the caller falls back to the request
            // URI.
            var firstProtoValue = values.FirstOrDefault()?.Split(',').FirstOrDefault()?.Trim();
            if (!string.IsNullOrEmpty(firstProtoValue)) return firstProtoValue;
            return null;
        }

        private static string GetXmlCommentsPath()
        {
            var assemblyName = Assembly.GetExecutingAssembly().GetName();
            // CodeBase is a URI, so it is converted to a local path; the XML file must share the
            // assembly's name.
            return Path.Combine(Path.GetDirectoryName(new Uri(assemblyName.CodeBase).LocalPath), $"{assemblyName.Name}.XML");
        }

        private static string GetFrameworkXmlCommentsPath()
        {
            var bodySchemaAttrAssembly = typeof(BodySchemaAttribute).Assembly;
            var codebase = new Uri(bodySchemaAttrAssembly.CodeBase).LocalPath;
            return Path.Combine(Path.GetDirectoryName(codebase), $"{bodySchemaAttrAssembly.GetName().Name}.XML");
        }
        

    }
}
