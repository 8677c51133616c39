// Stands in for Swashbuckle.Core's document generator and its docs/UI handlers: the document is built from Web API's ApiExplorer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using Newtonsoft.Json;
using Swashbuckle.Application;
using Swashbuckle.Swagger.Annotations;

namespace Swashbuckle.Swagger
{
    internal static class SwaggerGenerator
    {
        public static SwaggerDocument Generate(HttpRequestMessage request, SwaggerDocsConfig config)
        {
            var httpConfig = request.GetConfiguration();
            var apiExplorer = httpConfig.Services.GetApiExplorer();
            var xml = new XmlComments(config.XmlCommentsPaths);
            var registry = new SchemaRegistry(httpConfig.Formatters.JsonFormatter?.SerializerSettings, config.FullTypeNames,
                config.EnumsAsStrings, config.CamelCaseEnums) { XmlComments = xml };

            string rootUrl = config.RootUrlResolver?.Invoke(request) ??
                             request.RequestUri.GetLeftPart(UriPartial.Authority) + httpConfig.VirtualPathRoot.TrimEnd('/');
            var root = new Uri(rootUrl);
            var document = new SwaggerDocument
            {
                info = new Info { version = config.Version, title = config.Title },
                host = root.IsDefaultPort ? root.Host : root.Host + ":" + root.Port,
                basePath = root.AbsolutePath != "/" ? root.AbsolutePath : null,
                schemes = new List<string> { root.Scheme },
                paths = new Dictionary<string, PathItem>(),
                definitions = registry.Definitions,
                securityDefinitions = config.ApiKeys.Count == 0 ? null : config.ApiKeys.ToDictionary(k => k.Key, k => k.Build())
            };

            var operationFilters = config.OperationFilters.Select(f => f()).ToList();
            foreach (var group in apiExplorer.ApiDescriptions.GroupBy(d => PathOf(d)).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                var pathItem = new PathItem();
                foreach (var description in group)
                {
                    var operation = CreateOperation(description, group.Key, registry, xml);
                    foreach (var attribute in description.ActionDescriptor.GetCustomAttributes<SwaggerOperationFilterAttribute>())
                        ((IOperationFilter)Activator.CreateInstance(attribute.FilterType)).Apply(operation, registry, description);
                    foreach (var filter in operationFilters)
                        filter.Apply(operation, registry, description);
                    SetOperation(pathItem, description.HttpMethod.Method, operation);
                }
                document.paths[group.Key] = pathItem;
            }

            foreach (var filter in config.DocumentFilters)
                filter().Apply(document, registry, apiExplorer);
            return document;
        }

        /// <summary>The route as a Swagger path: "/" + template without query, constraints or catch-all marks.</summary>
        static string PathOf(ApiDescription description)
        {
            string path = description.RelativePath.Split('?')[0];
            return "/" + Regex.Replace(path, @"\{\*?([^}:?=]+)[^}]*\}", "{$1}");
        }

        /// <summary>The first action found for a path and verb keeps the place; later ones are left out.</summary>
        static void SetOperation(PathItem item, string method, Operation operation)
        {
            // When two actions share a path and verb, this stub keeps the first and drops the
            // rest. Swashbuckle instead throws NotSupportedException, unless a resolver has been
            // set with ResolveConflictingActions.
            switch (method.ToLowerInvariant())
            {
                case "get": item.get = item.get ?? operation; break;
                case "put": item.put = item.put ?? operation; break;
                case "post": item.post = item.post ?? operation; break;
                case "delete": item.delete = item.delete ?? operation; break;
                case "options": item.options = item.options ?? operation; break;
                case "head": item.head = item.head ?? operation; break;
                case "patch": item.patch = item.patch ?? operation; break;
            }
        }

        static Operation CreateOperation(ApiDescription description, string path, SchemaRegistry registry, XmlComments xml)
        {
            var action = description.ActionDescriptor;
            string controller = action.ControllerDescriptor.ControllerName;
            string methodId = action is ReflectedHttpActionDescriptor reflected ? XmlComments.MethodId(reflected.MethodInfo) : null;
            var operation = new Operation
            {
                tags = new List<string> { controller },
                operationId = action.GetCustomAttributes<SwaggerOperationAttribute>().FirstOrDefault()?.OperationId ?? controller + "_" + action.ActionName,
                summary = xml.Summary(methodId),
                description = xml.Text(methodId, "remarks"),
                consumes = MediaTypes(description.SupportedRequestBodyFormatters),
                produces = MediaTypes(description.SupportedResponseFormatters),
                responses = new Dictionary<string, Response>(),
                deprecated = action.GetCustomAttributes<ObsoleteAttribute>().Any() ? true : (bool?)null
            };

            var parameters = description.ParameterDescriptions.Select(p => CreateParameter(p, path, registry, xml, methodId)).ToList();
            operation.parameters = parameters.Count == 0 ? null : parameters;

            var responseType = description.ResponseDescription.ResponseType ?? description.ResponseDescription.DeclaredType;
            if (responseType == null || responseType == typeof(void))
                operation.responses["204"] = new Response { description = "No Content" };
            else if (typeof(HttpResponseMessage).IsAssignableFrom(responseType) || typeof(IHttpActionResult).IsAssignableFrom(responseType))
                operation.responses["200"] = new Response { description = "OK" };
            else
                operation.responses["200"] = new Response { description = "OK", schema = registry.GetOrRegister(responseType) };
            foreach (var attribute in action.GetCustomAttributes<SwaggerResponseAttribute>())
            {
                operation.responses[attribute.StatusCode.ToString()] = new Response
                {
                    description = attribute.Description ?? ((HttpStatusCode)attribute.StatusCode).ToString(),
                    schema = attribute.Type == null ? null : registry.GetOrRegister(attribute.Type)
                };
            }
            return operation;
        }

        static IList<string> MediaTypes(IEnumerable<System.Net.Http.Formatting.MediaTypeFormatter> formatters)
        {
            var types = formatters.SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct().ToList();
            return types.Count == 0 ? null : types;
        }

        static Parameter CreateParameter(ApiParameterDescription description, string path, SchemaRegistry registry, XmlComments xml, string methodId)
        {
            var descriptor = description.ParameterDescriptor;
            var parameter = new Parameter
            {
                name = description.Name,
                description = description.Documentation ?? xml.Text(methodId, "param", descriptor?.ParameterName ?? description.Name)
            };
            if (description.Source == ApiParameterSource.FromBody)
            {
                parameter.@in = "body";
                parameter.required = descriptor == null || !descriptor.IsOptional;
                parameter.schema = descriptor == null ? new Schema { type = "object" } : registry.GetOrRegister(descriptor.ParameterType);
                return parameter;
            }

            bool inPath = path.IndexOf("{" + description.Name + "}", StringComparison.OrdinalIgnoreCase) >= 0;
            parameter.@in = inPath ? "path" : "query";
            parameter.required = inPath || (descriptor != null && !descriptor.IsOptional);
            var schema = descriptor == null || registry.IsComplex(descriptor.ParameterType) ? null : registry.GetOrRegister(descriptor.ParameterType);
            if (schema == null || schema.type == "object")
                schema = new Schema { type = "string" };
            parameter.type = schema.type;
            parameter.format = schema.format;
            parameter.items = schema.items;
            parameter.@enum = schema.@enum;
            if (schema.type == "array")
                parameter.collectionFormat = "multi";
            if (!inPath && descriptor != null && descriptor.IsOptional && descriptor.DefaultValue != null)
                parameter.@default = descriptor.DefaultValue is Enum ? descriptor.DefaultValue.ToString() : descriptor.DefaultValue;
            return parameter;
        }

        public static string ToJson(SwaggerDocument document, bool indented)
        {
            return JsonConvert.SerializeObject(document, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = indented ? Formatting.Indented : Formatting.None
            });
        }
    }

    /// <summary>Answers GET swagger/docs/{apiVersion} with the document; another version gets 404.</summary>
    internal sealed class SwaggerDocsHandler : HttpMessageHandler
    {
        readonly SwaggerDocsConfig _config;

        public SwaggerDocsHandler(SwaggerDocsConfig config)
        {
            _config = config;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            string version = request.GetRouteData().Values.TryGetValue("apiVersion", out object value) ? value as string : null;
            if (version != _config.Version)
                return Task.FromResult(request.CreateErrorResponse(HttpStatusCode.NotFound, $"Unknown API version \"{version}\"."));
            string json = SwaggerGenerator.ToJson(SwaggerGenerator.Generate(request, _config), _config.Pretty);
            return Task.FromResult(new HttpResponseMessage { Content = new StringContent(json, Encoding.UTF8, "application/json") });
        }
    }

    /// <summary>Answers swagger/ui/... with a page that loads the document; without a docs config it redirects there.</summary>
    internal sealed class SwaggerUiHandler : HttpMessageHandler
    {
        /// <summary>
        /// This stub serves one small inline page that lists the operations and offers a Send
        /// button only for GETs without path parameters. Swashbuckle instead serves the embedded
        /// swagger-ui assets.
        /// </summary>
        const string Page = @"<!DOCTYPE html>
<html><head><meta charset=""utf-8""><title>API</title></head><body>
<h1 id=""title"">API</h1><p><a id=""docs""></a></p>
<p id=""key"" hidden>API key (<span id=""keyName""></span>): <input id=""keyValue""></p>
<div id=""operations""></div><pre id=""result""></pre>
<script>
var settings = {SETTINGS};
var docs = document.getElementById('docs'); docs.href = docs.textContent = settings.docsUrl;
if (settings.keyName) { document.getElementById('key').hidden = false; document.getElementById('keyName').textContent = settings.keyName; }
function send(url) {
  var key = document.getElementById('keyValue').value, headers = {};
  if (key && settings.keyIn === 'query') url += (url.indexOf('?') < 0 ? '?' : '&') + encodeURIComponent(settings.keyName) + '=' + encodeURIComponent(key);
  else if (key) headers[settings.keyName] = key;
  fetch(url, { headers: headers }).then(function (r) { return r.text(); }).then(function (t) { document.getElementById('result').textContent = t; });
}
fetch(settings.docsUrl).then(function (r) { return r.json(); }).then(function (doc) {
  document.getElementById('title').textContent = doc.info.title + ' ' + doc.info.version;
  var list = document.getElementById('operations');
  Object.keys(doc.paths).forEach(function (path) {
    Object.keys(doc.paths[path]).forEach(function (method) {
      var op = doc.paths[path][method], row = document.createElement('div');
      row.textContent = method.toUpperCase() + ' ' + path + (op.summary ? ' - ' + op.summary : '') + ' ';
      if (method === 'get' && path.indexOf('{') < 0) {
        var button = document.createElement('button'); button.textContent = 'Send';
        button.onclick = function () { send((doc.basePath || '') + path); }; row.appendChild(button);
      }
      list.appendChild(row);
    });
  });
});
</script></body></html>";

        readonly SwaggerDocsConfig _docsConfig;
        readonly SwaggerUiConfig _uiConfig;

        public SwaggerUiHandler(SwaggerDocsConfig docsConfig, SwaggerUiConfig uiConfig)
        {
            _docsConfig = docsConfig;
            _uiConfig = uiConfig;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            string root = (request.GetRequestContext()?.VirtualPathRoot ?? "/").TrimEnd('/') + "/";
            if (_docsConfig == null)
            {
                var redirect = new HttpResponseMessage(HttpStatusCode.Redirect);
                redirect.Headers.Location = new Uri(root + "swagger/ui/index", UriKind.Relative);
                return Task.FromResult(redirect);
            }
            string settings = JsonConvert.SerializeObject(new
            {
                docsUrl = root + Application.HttpConfigurationExtensions.DocsRouteTemplate.Replace("{apiVersion}", _docsConfig.Version),
                keyName = _uiConfig.ApiKeyName,
                keyIn = _uiConfig.ApiKeyIn
            });
            return Task.FromResult(new HttpResponseMessage { Content = new StringContent(Page.Replace("{SETTINGS}", settings), Encoding.UTF8, "text/html") });
        }
    }
}
