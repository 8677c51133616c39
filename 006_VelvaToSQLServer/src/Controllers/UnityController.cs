/*
 * Keeps one static Unity container for the process, created lazily by whichever of Container,
 * RegisterTypes() or RegisterType<T> runs first. Creation registers the current SmartApp value as
 * the ISmartApp instance. SmartApp must therefore be assigned before that first call; assigning it
 * later leaves the container holding the old value.
 */
using VelvaTo.SQLServer.Interfaces;
using VelvaTo.SQLServer.Utilities;
using VelvaTo.SQLServer.Views.Component;
using System.Data.SqlClient;
using Unity;
using Unity.Extension;
using Unity.Lifetime;

namespace VelvaTo.SQLServer.Controllers
{
    public static class UnityController
    {
        private static IUnityContainer _container;
        private static ISmartApp _smartApp;

        public static ISmartApp SmartApp
        {
            get { return _smartApp; }
            set { _smartApp = value; }
        }

        public static IUnityContainer Container
        {
            get
            {
                if (_container == null)
                {
                    _container = new UnityContainer();
                    RegisterTypes(_container);
                }

                return _container;
            }
        }

        public static void RegisterTypes()
        {
            if (_container == null)
            {
                _container = new UnityContainer();
                RegisterTypes(_container);
            }
        }

        public static void RegisterTypes(IUnityContainer container)
        {
            container.RegisterInstance<ISmartApp>(SmartApp);

            // These types are registered without an interface mapping, so they resolve by their
            // concrete type with Unity's default transient lifetime.
            container.RegisterType<ComboBox>();
            container.RegisterType<HTTPUtility>();
        }

        /// <summary>
        /// If this runs before the container exists, it creates it with the default registrations.
        /// </summary>
        public static void RegisterType<T>()
        {
            if (_container == null)
            {
                _container = new UnityContainer();
                RegisterTypes(_container);
            }

            // Adds T by its concrete type on top of the default registrations.
            _container.RegisterType(typeof(T));
        }
    }

}
