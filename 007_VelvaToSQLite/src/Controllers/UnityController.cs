using System.Web.Http;
using Unity;
using VelvaTo.SQLite;
using VelvaTo.SQLite.Views.Component;
using VelvaTo.SQLite.Interfaces;
using Unity.Lifetime;
using VelvaTo.SQLite.Utilities;

namespace VelvaTo.SQLite.Controllers
{
    public static class UnityController
    {
        private static IUnityContainer _container { get; set; }
        private static ISmartApp _SmartApp { get; set; }

        /// <summary>
        /// The application instance registered in the container
        /// </summary>
        public static ISmartApp SmartApp { get => _SmartApp; set => _SmartApp = value; }

        /// <summary>
        /// Gets the configured Unity container.
        /// </summary>
        public static IUnityContainer Container
        {
            get
            {
                // Created and registered on first access; the check is not locked, so concurrent
                // first access can build two containers.
                if (_container == null)
                {
                    _container = new UnityContainer();
                    RegisterTypes(_container);
                }
                return _container;
            }
        }

        /// <summary>
        /// Register instances
        /// </summary>
        public static void RegisterTypes()
        {
            // Does nothing once a container exists.
            if (_container == null)
            {
                _container = new UnityContainer();
                RegisterTypes(_container);
            }
        }

        /// <summary>
        /// Registers the type mappings with the Unity container.
        /// </summary>
        /// <remarks>There is no need to register concrete types such as controllers or
        /// API controllers (unless you want to change the defaults), as Unity
        /// allows resolving a concrete type even if it was not previously
        /// registered.</remarks>
        public static void RegisterTypes(IUnityContainer container)
        {
            // Typical usage
            container.RegisterInstance<ISmartApp>(SmartApp);
            container.RegisterType<ComboBox>();
            container.RegisterType<HTTPUtility>();           
        }

        /// <summary>
        /// Registers a type with Unity.
        /// </summary>
        /// <typeparam name="T">Interface or type to register with Unity.</typeparam>
        /// <remarks>Creates the container if it does not exist yet.</remarks>
        public static void RegisterType<T>()
        {
            // A container created here gets the default mappings of RegisterTypes first.
            if(_container == null)
            {
                _container = new UnityContainer();
                RegisterTypes(_container);
            }        

            _container.RegisterType<T>();
        }
    }
}
