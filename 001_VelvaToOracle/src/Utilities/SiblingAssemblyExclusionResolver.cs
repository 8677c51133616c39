using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Web.Http.Dispatcher;

namespace VelvaTo.Oracle.Utilities
{
    /// <summary>
    /// Classe responsável por filtrar as assemblies para acho e execução de Controllers
    /// </summary>
    public class SiblingAssemblyExclusionResolver : DefaultAssembliesResolver
    {
        /// <summary>
        /// Construtor da classe.
        /// </summary>
        public SiblingAssemblyExclusionResolver()
            : base()
        {
        }
        
        /// <summary>
        /// Lista de Assemblies considerando os filtros do <code>DefaultAssembliesResolver</code> e os filtros adicionais desta classe (ver <c>s_sibling_assemblies</c>)
        /// </summary>
        /// <returns></returns>
        public override ICollection<Assembly> GetAssemblies()
        {
            // The default resolver's set is kept and only narrowed, so nothing outside it is ever
            // added.
            ICollection<Assembly> assemblies = base.GetAssemblies();

            return assemblies.Where((assembly) =>
                                 {
                                     string name = assembly.GetName().Name;
                                     // Matching is by exact simple assembly name, case-sensitive,
                                     // so controllers in these assemblies are not discovered by
                                     // Web API.
                                     return !s_sibling_assemblies.Contains(name);
                                 }).ToList<Assembly>();
        }

        /// <summary>
        /// Assemblies/APIs que serão filtradas da seção de execução de códigos de APIs (filtro adicional ao <code>DefaultAssembliesResolver</code>)
        /// </summary>
        private static readonly string[] s_sibling_assemblies = new string[] { "GalroVan", "SmartClientAPI", "VelvaTo.SQLServer", "VelvaTo.SQLite" };
    }
}
