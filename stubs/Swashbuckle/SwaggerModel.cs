// Stands in for Swashbuckle.Swagger (Swashbuckle.Core): the Swagger 2.0 document model and the filter interfaces.
using System.Collections.Generic;
using System.Web.Http.Description;
using Newtonsoft.Json;

namespace Swashbuckle.Swagger
{
    public interface IOperationFilter
    {
        void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription);
    }

    public interface IDocumentFilter
    {
        void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer);
    }

    /// <summary>
    /// Swashbuckle's SwaggerDocument also has consumes, produces, parameters, responses, tags,
    /// externalDocs and vendorExtensions, which this stub leaves out.
    /// </summary>
    public class SwaggerDocument
    {
        public readonly string swagger = "2.0";
        public Info info;
        public string host;
        public string basePath;
        public IList<string> schemes;
        public IDictionary<string, PathItem> paths;
        public IDictionary<string, Schema> definitions;
        public IDictionary<string, SecurityScheme> securityDefinitions;
        public IList<IDictionary<string, IEnumerable<string>>> security;
    }

    public class Info
    {
        public string version;
        public string title;
        public string description;
    }

    public class PathItem
    {
        public Operation get;
        public Operation put;
        public Operation post;
        public Operation delete;
        public Operation options;
        public Operation head;
        public Operation patch;
    }

    public class Operation
    {
        public IList<string> tags;
        public string summary;
        public string description;
        public string operationId;
        public IList<string> consumes;
        public IList<string> produces;
        public IList<Parameter> parameters;
        public IDictionary<string, Response> responses;
        public bool? deprecated;
        public IList<IDictionary<string, IEnumerable<string>>> security;
        /// <summary>Written as extra properties of the operation.</summary>
        [JsonExtensionData]
        public IDictionary<string, object> vendorExtensions;
    }

    public class Parameter
    {
        public string name;
        public string @in;
        public string description;
        public bool? required;
        /// <summary>For body parameters.</summary>
        public Schema schema;
        public string type;
        public string format;
        public Schema items;
        public string collectionFormat;
        public object @default;
        public IList<object> @enum;
    }

    public class Schema
    {
        [JsonProperty("$ref")]
        public string @ref;
        public string type;
        public string format;
        public string description;
        public object @default;
        public double? maximum;
        public double? minimum;
        public int? maxLength;
        public int? minLength;
        public string pattern;
        public IList<string> required;
        public IList<object> @enum;
        public Schema items;
        public IList<Schema> allOf;
        public IDictionary<string, Schema> properties;
        public Schema additionalProperties;
    }

    public class Response
    {
        public string description;
        public Schema schema;
    }

    public class SecurityScheme
    {
        public string type;
        public string description;
        public string name;
        public string @in;
    }
}
