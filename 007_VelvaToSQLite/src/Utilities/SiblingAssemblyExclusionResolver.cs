using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http.Dispatcher;

namespace VelvaTo.SQLite.Utilities
{
    /// <summary>
    /// Assembly resolver to exclude known framework assemblies.
    /// </summary>
    public class SiblingAssemblyExclusionResolver : DefaultAssembliesResolver
    {
        /// <summary>
        /// Strings representing the standard framework assemblies, as they are not needed to be checked for
        /// any Controllers.
        /// </summary>
        private static readonly string[] StandardLibAssemblyPatterns = new[] { "VelvaTo.Core", "VelvaTo.Lib.SQLite" };

        /// <summary>
        /// Returns the default list of assemblies without the standard framework assemblies.
        /// </summary>
        /// <returns>List of assemblies.</returns>
        public override ICollection<Assembly> GetAssemblies()
        {
            // Call baseclass to return default list of assemblies.
            var AllAssemblies = base.GetAssemblies();

            // Remove unnecessary assemblies.
            return AllAssemblies.Where(y => !StandardLibAssemblyPatterns.Contains(y.GetName().Name)).ToList();
        }
    }
}
