// Stands in for Swashbuckle.Core's XML comments reader: summary/remarks/param texts from compiler-made XML doc files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Swashbuckle.Swagger
{
    internal sealed class XmlComments
    {
        readonly Dictionary<string, XElement> _members = new Dictionary<string, XElement>();

        /// <summary>Reads each file; a file that is not there is skipped.</summary>
        public XmlComments(IEnumerable<string> paths)
        {
            foreach (string path in paths)
            {
                // A missing file is skipped silently here. In Swashbuckle, a path given to
                // IncludeXmlComments is loaded as an XPathDocument, which throws when the file
                // does not exist.
                if (!File.Exists(path)) continue;
                foreach (var member in XDocument.Load(path).Descendants("member"))
                {
                    string name = (string)member.Attribute("name");
                    if (name != null) _members[name] = member;
                }
            }
        }

        public string Summary(string memberId) => Text(memberId, "summary");

        public string Text(string memberId, string element, string paramName = null)
        {
            if (memberId == null || !_members.TryGetValue(memberId, out var member)) return null;
            var node = member.Elements(element).FirstOrDefault(e => paramName == null || (string)e.Attribute("name") == paramName);
            if (node == null) return null;
            string text = string.Concat(node.Nodes().Select(NodeText));
            text = Regex.Replace(text, @"\s+", " ").Trim();
            return text.Length == 0 ? null : text;
        }

        static string NodeText(XNode node)
        {
            if (node is XText text) return text.Value;
            if (!(node is XElement e)) return string.Empty;
            string reference = (string)e.Attribute("cref") ?? (string)e.Attribute("langword") ?? (string)e.Attribute("name");
            if (reference != null && !e.Nodes().Any())
                return reference.Substring(reference.LastIndexOf('.') + 1);
            return " " + string.Concat(e.Nodes().Select(NodeText)) + " ";
        }

        public static string TypeId(Type type) => "T:" + TypeName(type);

        public static string MethodId(MethodInfo method)
        {
            var parameters = method.GetParameters();
            string id = "M:" + TypeName(method.DeclaringType) + "." + method.Name;
            return parameters.Length == 0 ? id : id + "(" + string.Join(",", parameters.Select(p => ParameterTypeName(p.ParameterType))) + ")";
        }

        public static string TypeName(Type type) => (type.IsGenericType ? type.GetGenericTypeDefinition() : type).FullName.Replace('+', '.');

        static string ParameterTypeName(Type type)
        {
            if (type.IsByRef) return ParameterTypeName(type.GetElementType()) + "@";
            if (type.IsArray) return ParameterTypeName(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            if (!type.IsGenericType) return type.FullName.Replace('+', '.');
            string name = type.GetGenericTypeDefinition().FullName.Replace('+', '.');
            return name.Substring(0, name.IndexOf('`')) + "{" + string.Join(",", type.GetGenericArguments().Select(ParameterTypeName)) + "}";
        }
    }
}
