using Unity;
using Unity.Lifetime;
using VelvaTo.Oracle.Views.Component;
using VelvaTo.Oracle.Views.Forms;
using VelvaTo.Oracle.Interfaces;
using VelvaTo.Oracle.Utilities;
using HTTPUtility = VelvaTo.SQLServer.Utilities.HTTPUtility;
using ComboBox = VelvaTo.SQLServer.Views.Component.ComboBox;

namespace VelvaTo.Oracle.Controllers
{
    /// <summary>
    /// Holds a lazily created Unity container shared across the application.
    /// </summary>
    public static class UnityController
    {
        public static ISmartApp SmartApp { get; set; }

        private static IUnityContainer container;
        /// <summary>
        /// The first access creates the container and registers the default types.
        /// </summary>
        public static IUnityContainer Container
        {
            get
            {
                if (container == null)
                {
                    container = new UnityContainer();
                    RegisterTypes(container);
                }

                return container;
            }
        }

        public static void RegisterTypes()
        {
            // Does nothing if the container already exists, so registrations are not repeated.
            if (container == null)
            {
                container = new UnityContainer();
                RegisterTypes(container);
            }
        }

        public static void RegisterTypes(IUnityContainer container)
        {
            IUnityContainer conSmartApp3 = container.RegisterType<ISmartApp, SmartApp>(new ContainerControlledLifetimeManager());
            // SmartApp must be set before the container is first used, otherwise the registered
            // instance is null. This registration comes after the type mapping, so it is the one
            // Unity uses to resolve ISmartApp.
            IUnityContainer conSmartApp = container.RegisterInstance(SmartApp);
            IUnityContainer conCmb = container.RegisterType<ComboBox>();
            IUnityContainer httpUtils = container.RegisterType<HTTPUtility>();
        }

        /// <summary>
        /// Called before the container exists, this creates it with the default registrations.
        /// </summary>
        public static void RegisterType<T>()
        {
            if (container == null)
            {
                container = new UnityContainer();
                RegisterTypes(container);
            }

            IUnityContainer registeredType = container.RegisterType<T>();
        }
    }
}
