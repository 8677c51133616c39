/*
 * Configures Swashbuckle for the Web API. Register sets the document's root URL, version and
 * title, four header-based API key schemes, XML comment sources and the operation and document
 * filters, and turns on the Swagger UI with x-api-key support. ExportDocument reuses Register on a
 * fresh in-memory configuration and fetches the generated document through an in-process
 * HttpServer, so the JSON can be produced without a listening host. ResolveRootUrl and
 * GetFirstHeaderValue build the root URL from forwarded headers when a proxy supplies them.
 */
using VelvaTo.Core.Models;
using VelvaTo.XD.Filters;
using VelvaTo.XD.Interfaces;
using Swashbuckle.Application;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.Dispatcher;

namespace VelvaTo.XD
{
    public class SwaggerConfig
    {
        public const string _XApiKey = "x-api-key";
        public const string _Header = "header";
        public const string _Authorization = "Authorization";
        public const string _CfAccessClientId = "CF-Access-Client-Id";
        public const string _CfAccessClientSecret = "CF-Access-Client-Secret";

        public static void Register(HttpConfiguration config, ISmartApp smartApp)
        {
            config.EnableSwagger(c =>
            {
                // Computes the root URL per request, so the document reflects the scheme and host
                // the caller used, including forwarded ones.
                c.RootUrl(request => ResolveRootUrl(request));
                // A null app version or name becomes an empty string.
                c.SingleApiVersion(smartApp._appVersion ?? "", smartApp._appName ?? "");
                c.PrettyPrint();

                c.ApiKey(_XApiKey).Description("Enter your API key here.").Name(_XApiKey).In(_Header);
                c.ApiKey(_Authorization).Description("Paste your JWT token here, including the word 'Bearer' and a space. Example: Bearer eyJhbGciOiJIUzI1NiIsInR5cCI6IkpXVCJ9...").Name(_Authorization).In(_Header);
                c.ApiKey(_CfAccessClientId).Description("Only when accessing through Cloudflare Tunnel: the service token's Client ID (ends in .access). Leave empty otherwise.").Name(_CfAccessClientId).In(_Header);
                c.ApiKey(_CfAccessClientSecret).Description("Only when accessing through Cloudflare Tunnel: the service token's Client Secret. Leave empty otherwise.").Name(_CfAccessClientSecret).In(_Header);

                c.IncludeXmlComments(GetXmlCommentsPath());

                string coreXml = GetCoreXmlCommentsPath();
                // The core assembly's comments are optional and are added only when the file sits
                // beside its DLL.
                if (File.Exists(coreXml)) c.IncludeXmlComments(coreXml);

                //The generated swagger will have schema_Id property set auto-generated value by default
                // (for which swagger-codegen could create reasonable class name according the property name)
                //This setting changes auto generation behavior to always use full type name instead of that
                //
                //Considering collision the full type name including the namespace may not be the best approach,
                //but as long as the full type name is not too complicated this seems to work pretty well.
                c.UseFullTypeNameInSchemaIds();

                c.DescribeAllEnumsAsStrings(false);

                 c.OperationFilter<AddDefaultValues>();
                 c.OperationFilter<SwaggerIgnoreFilter>();
                 c.OperationFilter<BodySchemaFilter>();

                 c.DocumentFilter<AddGlobalSecurityRequirement>();
            })
            .EnableSwaggerUi(c =>
            {
                // Wires the UI's API key helper to the x-api-key header only.
                c.EnableApiKeySupport(_XApiKey, _Header);
            });
        }

        public static string ExportDocument(ISmartApp smartApp)
        {
            HttpConfiguration config = new HttpConfiguration();
            Register(config, smartApp);

            // Resets the formatters to JSON alone and maps the routes, so the in-memory
            // configuration can serve the swagger docs route.
            config.Formatters.Clear();
            config.Formatters.Add(new JsonMediaTypeFormatter());
            config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute("DefaultApi", "{apiVersion}/{controller}/{ID}", new { ID = RouteParameter.Optional });
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            config.EnsureInitialized();

            using (HttpServer host = new HttpServer(config))
            using (HttpClient client = new HttpClient(host))
            {
                // The request runs in process through the HttpServer handler. The version segment
                // must match the one given to SingleApiVersion.
                HttpResponseMessage response = client.GetAsync($"http://localhost/swagger/docs/{smartApp._appVersion}").GetAwaiter().GetResult();
                string content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                // A non-success status becomes an exception carrying the status code and the
                // response body.
                if (!response.IsSuccessStatusCode)
                {
                    throw new InvalidOperationException($"Swagger export failed with HTTP {(int)response.StatusCode}: {content}");
                }

                return content;
            }
        }

        static string ResolveRootUrl(HttpRequestMessage request)
        {
            string scheme = GetFirstHeaderValue(request, "X-Forwarded-Proto");
            string host = GetFirstHeaderValue(request, "X-Forwarded-Host");
            string port = GetFirstHeaderValue(request, "X-Forwarded-Port");

            string requestScheme = scheme ?? request.RequestUri.Scheme;
            string requestHost = host ?? request.RequestUri.Host;
            // Takes the port from the request URI only when neither scheme nor host was forwarded,
            // and only if it isn't the default port. A forwarded scheme or host without a
            // forwarded port yields no port.
            string requestPort = port ?? (scheme != null || host != null ? null : request.RequestUri.IsDefaultPort ? null : request.RequestUri.Port.ToString(CultureInfo.InvariantCulture));
            // Drops default ports: forwarded https with port 443 gives a URL without a port, while
            // an unforwarded request on port 8080 keeps it.
            if ((requestScheme == Uri.UriSchemeHttps && requestPort == "443") ||
                (requestScheme == Uri.UriSchemeHttp && requestPort == "80"))
            {
                requestPort = null;
            }

            // Trimming the trailing slash means a root virtual path of / adds nothing to the URL.
            string path = request.GetConfiguration().VirtualPathRoot.TrimEnd('/');

            if (!string.IsNullOrEmpty(requestPort))
            {
                return $"{requestScheme}://{requestHost}:{requestPort}{path}";
            }

            return $"{requestScheme}://{requestHost}{path}";
        }

        static string GetFirstHeaderValue(HttpRequestMessage request, string headerName)
        {
            if (!request.Headers.TryGetValues(headerName, out System.Collections.Generic.IEnumerable<string> values))
            {
                return null;
            }

            // Takes the first header instance and its first comma-separated entry, trimmed, so
            // "https, http" yields "https". An empty result counts as absent.
            string value = values.FirstOrDefault()?.Split(',')[0].Trim();
            return string.IsNullOrEmpty(value) ? null : value;
        }

        static string GetXmlCommentsPath()
        {
            var assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName();
            // CodeBase is a URI, so LocalPath turns it into a file path before the .xml name is
            // combined with its directory.
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath), assemblyName.Name + ".xml");
        }

        static string GetCoreXmlCommentsPath()
        {
            var coreAssembly = typeof(VelvaTo.Core.CustomAttributes.BodySchemaAttribute).Assembly;
            string dllPath = new Uri(coreAssembly.CodeBase).LocalPath;
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(dllPath), coreAssembly.GetName().Name + ".xml");
        }
    }
}
