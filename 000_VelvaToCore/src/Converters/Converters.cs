/*
 * Holds the shared Json.NET settings and turns XML or JSON error-reply bodies into typed objects,
 * swallowing any parse failure.
 */
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VelvaTo.Core.Converters
{
    public static partial class Converter
    {
        /// <summary>
        /// Ignore leaves $type and $id as plain properties, and DateParseHandling.None keeps
        /// date-like strings as strings. Only DateTime targets go through the ISO converter, which
        /// reads a text without a zone as UTC.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal } }
        };
    }

    public static class XmlConverter
    {
        public static T DeserializeXml<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// An error reply's body: XML when its Content-Type contains "xml" in any case, else JSON.
        /// A body that parses as neither gives default.
        /// </summary>
        public static T DeserializeErrorReply<T>(string contentType, string body)
        {
            try
            {
                // A content type such as application/problem+xml picks XML, while a null or empty
                // one picks JSON. The JSON path uses JsonConvert's default settings rather than
                // Settings.
                if (!string.IsNullOrEmpty(contentType) && contentType.ToLower().Contains("xml"))
                    return DeserializeXml<T>(body);
                return JsonConvert.DeserializeObject<T>(body);
            }
            catch (System.Exception)
            {
                return default;
            }
        }
    }
}
