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

        static readonly string[] _siblings = { "Microsoft.Owin.Host.SystemWeb", "Microsoft.Owin.Host.HttpListener" };

        public override ICollection<Assembly> GetAssemblies()
        {
            ICollection<Assembly> baseAssemblies = base.GetAssemblies();
            // Matching uses the simple assembly name, so every version of a listed host is
            // removed.
            return baseAssemblies.Where(d => !_siblings.Contains(d.GetName().Name)).ToList();
        }
    }
}
