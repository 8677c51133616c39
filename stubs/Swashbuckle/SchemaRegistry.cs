// Stands in for Swashbuckle.Swagger.SchemaRegistry (Swashbuckle.Core): JSON schemas for CLR types, complex ones kept as definitions.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Swashbuckle.Swagger
{
    public class SchemaRegistry
    {
        static readonly Dictionary<Type, (string type, string format)> Primitives = new Dictionary<Type, (string, string)>
        {
            [typeof(short)] = ("integer", "int32"), [typeof(ushort)] = ("integer", "int32"), [typeof(int)] = ("integer", "int32"),
            [typeof(uint)] = ("integer", "int64"), [typeof(long)] = ("integer", "int64"), [typeof(ulong)] = ("integer", "int64"),
            [typeof(byte)] = ("integer", "int32"), [typeof(sbyte)] = ("integer", "int32"),
            [typeof(float)] = ("number", "float"), [typeof(double)] = ("number", "double"), [typeof(decimal)] = ("number", "double"),
            [typeof(bool)] = ("boolean", null), [typeof(string)] = ("string", null), [typeof(char)] = ("string", null),
            [typeof(DateTime)] = ("string", "date-time"), [typeof(DateTimeOffset)] = ("string", "date-time"),
            [typeof(TimeSpan)] = ("string", null), [typeof(Guid)] = ("string", "uuid"), [typeof(Uri)] = ("string", null),
            [typeof(byte[])] = ("string", "byte"),
        };

        readonly IContractResolver _resolver;
        readonly bool _fullTypeNames, _enumsAsStrings, _camelCaseEnums;
        readonly Dictionary<string, Type> _typesById = new Dictionary<string, Type>();
        internal XmlComments XmlComments;

        /// <summary>
        /// Only the serializer settings and three flags are taken here. Swashbuckle's constructor
        /// also takes custom type mappings, schema and model filters and a schema-id selector.
        /// </summary>
        public SchemaRegistry(JsonSerializerSettings jsonSerializerSettings, bool useFullTypeNameInSchemaIds = false,
            bool describeAllEnumsAsStrings = false, bool describeStringEnumsInCamelCase = false)
        {
            _resolver = jsonSerializerSettings?.ContractResolver ?? new DefaultContractResolver();
            _fullTypeNames = useFullTypeNameInSchemaIds;
            _enumsAsStrings = describeAllEnumsAsStrings;
            _camelCaseEnums = describeStringEnumsInCamelCase;
            Definitions = new Dictionary<string, Schema>();
        }

        /// <summary>The schemas of complex types, by schema id.</summary>
        public IDictionary<string, Schema> Definitions { get; }

        /// <summary>An inline schema for simple types, arrays and dictionaries; a $ref into Definitions for complex types.</summary>
        public Schema GetOrRegister(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (Primitives.TryGetValue(type, out var primitive))
                return new Schema { type = primitive.type, format = primitive.format };

            var contract = _resolver.ResolveContract(type);
            // Here, only a converter on the enum's own contract makes it a string schema.
            // Swashbuckle also counts a StringEnumConverter listed in the serializer settings'
            // Converters.
            if (type.IsEnum)
                return EnumSchema(type, _enumsAsStrings || contract.Converter is StringEnumConverter);
            switch (contract)
            {
                case JsonDictionaryContract dictionary:
                    // The key type is ignored here, so every dictionary gets additionalProperties.
                    // For an enum key type, Swashbuckle instead lists each enum name as a
                    // property.
                    return new Schema { type = "object", additionalProperties = ItemSchema(dictionary.DictionaryValueType) };
                case JsonArrayContract array:
                    return new Schema { type = "array", items = ItemSchema(array.CollectionItemType) };
                case JsonObjectContract obj when type != typeof(object) && obj.Converter == null:
                    string id = SchemaId(type);
                    if (!_typesById.TryGetValue(id, out Type known))
                    {
                        _typesById[id] = type;
                        Definitions[id] = null;
                        Definitions[id] = ObjectSchema(type, obj);
                    }
                    else if (known != type)
                        throw new InvalidOperationException($"Conflicting schemaIds: {type.FullName} and {known.FullName} both map to \"{id}\"; use UseFullTypeNameInSchemaIds.");
                    return new Schema { @ref = "#/definitions/" + id };
                case JsonPrimitiveContract _:
                    return new Schema { type = "string" };
                default:
                    return new Schema { type = "object" };
            }
        }

        /// <summary>True for types that get a definition (a $ref) rather than an inline schema.</summary>
        internal bool IsComplex(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return !type.IsEnum && !Primitives.ContainsKey(type) && type != typeof(object) &&
                   _resolver.ResolveContract(type) is JsonObjectContract contract && contract.Converter == null;
        }

        Schema ItemSchema(Type type) => type == null ? new Schema { type = "object" } : GetOrRegister(type);

        Schema EnumSchema(Type type, bool asStrings)
        {
            if (asStrings)
            {
                // Names come straight from Enum.GetNames and are camel-cased only by the registry
                // flag. Swashbuckle also uses [EnumMember] values, and it camel-cases when the
                // StringEnumConverter has CamelCaseText set.
                var names = Enum.GetNames(type).Select(n => _camelCaseEnums ? char.ToLowerInvariant(n[0]) + n.Substring(1) : n);
                return new Schema { type = "string", @enum = names.Cast<object>().ToList() };
            }
            var values = Enum.GetValues(type).Cast<object>().Select(v => (object)Convert.ToInt64(v)).Distinct().ToList();
            return new Schema { type = "integer", format = "int32", @enum = values };
        }

        Schema ObjectSchema(Type type, JsonObjectContract contract)
        {
            var schema = new Schema { type = "object", description = XmlComments?.Summary(XmlComments.TypeId(type)), properties = new Dictionary<string, Schema>() };
            var required = new List<string>();
            foreach (var property in contract.Properties.Where(p => !p.Ignored && p.Readable))
            {
                var propertySchema = GetOrRegister(property.PropertyType);
                var attributes = property.AttributeProvider?.GetAttributes(true) ?? new List<Attribute>();
                if (property.Required == Required.Always || property.Required == Required.AllowNull || attributes.OfType<RequiredAttribute>().Any())
                    required.Add(property.PropertyName);
                if (propertySchema.@ref == null)
                {
                    if (property.DeclaringType != null && property.UnderlyingName != null)
                        propertySchema.description = XmlComments?.Summary("P:" + XmlComments.TypeName(property.DeclaringType) + "." + property.UnderlyingName);
                    foreach (var attribute in attributes)
                    {
                        switch (attribute)
                        {
                            case StringLengthAttribute a: propertySchema.maxLength = a.MaximumLength; propertySchema.minLength = a.MinimumLength > 0 ? a.MinimumLength : (int?)null; break;
                            case MaxLengthAttribute a: propertySchema.maxLength = a.Length; break;
                            case MinLengthAttribute a: propertySchema.minLength = a.Length; break;
                            case RangeAttribute a: propertySchema.minimum = Convert.ToDouble(a.Minimum); propertySchema.maximum = Convert.ToDouble(a.Maximum); break;
                            case RegularExpressionAttribute a: propertySchema.pattern = a.Pattern; break;
                        }
                    }
                }
                schema.properties[property.PropertyName] = propertySchema;
            }
            if (required.Count > 0)
                schema.required = required;
            return schema;
        }

        string SchemaId(Type type)
        {
            string name = type.Name;
            if (type.IsGenericType)
                name = name.Substring(0, name.IndexOf('`')) + "[" + string.Join(",", type.GetGenericArguments().Select(SchemaId)) + "]";
            if (!_fullTypeNames)
                return name;
            if (type.IsNested)
                return SchemaId(type.DeclaringType) + "." + name;
            return string.IsNullOrEmpty(type.Namespace) ? name : type.Namespace + "." + name;
        }
    }
}
