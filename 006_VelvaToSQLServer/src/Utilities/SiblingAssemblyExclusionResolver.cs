using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http.Dispatcher;

namespace VelvaTo.SQLServer.Utilities
{
    /// <summary>
    /// Removes the OWIN host assemblies from Web API's assembly scan, so controllers are only
    /// looked for in the remaining assemblies.
    /// </summary>
    public class SiblingAssemblyExclusionResolver : DefaultAssembliesResolver
    {
        public SiblingAssemblyExclusionResolver() : base()
        { }

        /// <summary>
        /// Also removes the data providers loaded beside the running one (their controllers declare
        /// the same routes); without an argument this assembly is the running one.
        /// </summary>
        public SiblingAssemblyExclusionResolver(Assembly runningProvider) : this()
        {
            _running = runningProvider.GetName().Name;
        }

        static readonly string[] _siblings = { "Microsoft.Owin.Host.SystemWeb", "Microsoft.Owin.Host.HttpListener" };
        static readonly string[] _providers = { "VelvaTo.SQLServer", "VelvaTo.SQLite", "VelvaTo.Oracle" };
        readonly string _running = typeof(SiblingAssemblyExclusionResolver).Assembly.GetName().Name;

        public override ICollection<Assembly> GetAssemblies()
        {
            ICollection<Assembly> baseAssemblies = base.GetAssemblies();
            // Matching uses the simple assembly name, so every version of a listed host is
            // removed.
            return baseAssemblies.Where(d => !_siblings.Contains(d.GetName().Name) && (d.GetName().Name == _running || !_providers.Contains(d.GetName().Name))).ToList();
        }
    }
}
