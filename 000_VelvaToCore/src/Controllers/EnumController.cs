/*
 * Looks up an assembly by name, first among those already loaded and then by loading it, and
 * collects its public enums. The list can be narrowed to one name, and the enums come back as
 * ExternalEnum records inside a SmartResponse. A missing assembly name gives a failure, and an
 * unknown assembly or enum name gives a NotFound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;

namespace VelvaTo.Core.Controllers
{
    public static class EnumController
    {
        /// <summary>
        /// Lists the public enums of the named assembly (all of them, or those whose name or full
        /// name is enumName) with their values. Data is a List&lt;ExternalEnum&gt; when OK.
        /// </summary>
        public static SmartResponse GetEnums(string assemblyName, string enumName)
        {
            if (string.IsNullOrWhiteSpace(assemblyName))
                return new SmartResponse().GetFailed("Enums", "An assembly name is required.");

            // Already-loaded assemblies are searched first by simple name, ignoring case, so
            // nothing is loaded when the assembly is already in the AppDomain.
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => string.Equals(a.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase));
            if (assembly == null)
            {
                try
                {
                    // Any load failure, not only a missing file, ends in the NotFound reply.
                    assembly = Assembly.Load(assemblyName);
                }
                catch (Exception)
                {
                    return new SmartResponse().NotFound("Assembly", assemblyName);
                }
            }

            // Nested public enums count too, and a nested enum's FullName uses '+', e.g.
            // VelvaTo.Core.Enums.Enums+DatabaseTypeUniversal, with Values {SQLite:0, SQLServer:1,
            // Oracle:2}.
            var enums = assembly.GetTypes()
                .Where(t => t.IsEnum && (t.IsPublic || t.IsNestedPublic))
                .Where(t => string.IsNullOrEmpty(enumName)
                            || string.Equals(t.Name, enumName, StringComparison.OrdinalIgnoreCase)
                            || string.Equals(t.FullName, enumName, StringComparison.OrdinalIgnoreCase))
                .Select(t => new ExternalEnum
                {
                    Assembly = assembly.GetName().Name,
                    Name = t.Name,
                    FullName = t.FullName,
                    Values = Enum.GetNames(t).ToDictionary(n => n, n => Convert.ToInt64(Enum.Parse(t, n)))
                })
                .ToList();

            // With no enumName, an assembly without public enums still answers OK with an empty
            // list.
            if (!string.IsNullOrEmpty(enumName) && enums.Count == 0)
                return new SmartResponse().NotFound("Enum", enumName);

            return new SmartResponse { Status = HttpStatusCode.OK, Data = enums };
        }
    }
}
