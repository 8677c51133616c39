// Stands in for Swashbuckle.Application (Swashbuckle.Core): EnableSwagger / EnableSwaggerUi and their option builders.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using Swashbuckle.Swagger;

namespace Swashbuckle.Application
{
    public static class HttpConfigurationExtensions
    {
        /// <summary>
        /// The docs route is fixed in this stub. Swashbuckle also has an EnableSwagger overload
        /// that takes its own route template and uses this one as the default.
        /// </summary>
        internal const string DocsRouteTemplate = "swagger/docs/{apiVersion}";

        /// <summary>Serves the Swagger 2.0 document of this configuration's API at GET swagger/docs/{apiVersion}.</summary>
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure = null)
        {
            var config = new SwaggerDocsConfig();
            configure?.Invoke(config);
            httpConfig.Routes.MapHttpRoute("swagger_docs", DocsRouteTemplate, null, null, new SwaggerDocsHandler(config));
            return new SwaggerEnabledConfiguration(httpConfig, config);
        }
    }

    public class SwaggerEnabledConfiguration
    {
        readonly HttpConfiguration _httpConfig;
        readonly SwaggerDocsConfig _docsConfig;

        internal SwaggerEnabledConfiguration(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
        {
            _httpConfig = httpConfig;
            _docsConfig = docsConfig;
        }

        /// <summary>Serves a plain page listing the document's operations at swagger/ui/..., and sends "swagger" there.</summary>
        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure = null)
        {
            var config = new SwaggerUiConfig();
            configure?.Invoke(config);
            _httpConfig.Routes.MapHttpRoute("swagger_ui", "swagger/ui/{*assetPath}", null, null, new SwaggerUiHandler(_docsConfig, config));
            _httpConfig.Routes.MapHttpRoute("swagger_ui_shortcut", "swagger", null, null, new SwaggerUiHandler(null, null));
        }
    }

    public class SwaggerDocsConfig
    {
        internal Func<HttpRequestMessage, string> RootUrlResolver;
        internal string Version = "v1", Title = "API";
        internal bool Pretty, FullTypeNames, EnumsAsStrings, CamelCaseEnums;
        internal readonly List<ApiKeySchemeBuilder> ApiKeys = new List<ApiKeySchemeBuilder>();
        internal readonly List<string> XmlCommentsPaths = new List<string>();
        internal readonly List<Func<IOperationFilter>> OperationFilters = new List<Func<IOperationFilter>>();
        internal readonly List<Func<IDocumentFilter>> DocumentFilters = new List<Func<IDocumentFilter>>();

        /// <summary>Gives host, basePath and scheme of the document; by default the request's own address.</summary>
        public void RootUrl(Func<HttpRequestMessage, string> rootUrlResolver) => RootUrlResolver = rootUrlResolver;

        /// <summary>
        /// Returns nothing in this stub, while Swashbuckle returns an InfoBuilder for the
        /// document's description, terms, contact and license, so calls chained on it have nothing
        /// to attach to here.
        /// </summary>
        public void SingleApiVersion(string version, string title)
        {
            Version = version;
            Title = title;
        }

        public void PrettyPrint() => Pretty = true;

        /// <summary>Declares an "apiKey" security scheme under <paramref name="name"/>.</summary>
        public ApiKeySchemeBuilder ApiKey(string name)
        {
            var builder = new ApiKeySchemeBuilder(name);
            ApiKeys.Add(builder);
            return builder;
        }

        /// <summary>Summary, remarks and param texts of actions and models come from this file.</summary>
        public void IncludeXmlComments(string filePath) => XmlCommentsPaths.Add(filePath);

        public void UseFullTypeNameInSchemaIds() => FullTypeNames = true;

        public void DescribeAllEnumsAsStrings(bool camelCase = false)
        {
            EnumsAsStrings = true;
            CamelCaseEnums = camelCase;
        }

        public void OperationFilter<TFilter>() where TFilter : IOperationFilter, new() => OperationFilters.Add(() => new TFilter());

        public void DocumentFilter<TFilter>() where TFilter : IDocumentFilter, new() => DocumentFilters.Add(() => new TFilter());
    }

    public class ApiKeySchemeBuilder
    {
        internal readonly string Key;
        readonly SecurityScheme _scheme = new SecurityScheme { type = "apiKey" };

        internal ApiKeySchemeBuilder(string key)
        {
            Key = key;
        }

        public ApiKeySchemeBuilder Description(string description) { _scheme.description = description; return this; }
        public ApiKeySchemeBuilder Name(string name) { _scheme.name = name; return this; }
        public ApiKeySchemeBuilder In(string apiKeyIn) { _scheme.@in = apiKeyIn; return this; }

        internal SecurityScheme Build() => new SecurityScheme { type = _scheme.type, description = _scheme.description, name = _scheme.name, @in = _scheme.@in };
    }

    public class SwaggerUiConfig
    {
        internal string ApiKeyName, ApiKeyIn;

        /// <summary>The UI page asks for a key and sends it as <paramref name="name"/> in the header or query.</summary>
        public void EnableApiKeySupport(string name, string apiKeyIn)
        {
            ApiKeyName = name;
            ApiKeyIn = apiKeyIn;
        }
    }
}
