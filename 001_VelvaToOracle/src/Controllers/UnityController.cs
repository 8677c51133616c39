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
            // SmartApp must be set before the container is first used, otherwise the registered
            // instance is null.
            IUnityContainer conSmartApp = container.RegisterInstance(SmartApp);
            // This registration comes after the instance registration, so it is the one Unity uses
            // to resolve ISmartApp.
            IUnityContainer conSmartApp3 = container.RegisterType<ISmartApp, SmartApp>(new ContainerControlledLifetimeManager());
            IUnityContainer conCmb = container.RegisterType<ComboBox>();
            IUnityContainer httpUtils = container.RegisterType<HTTPUtility>();
        }

        /// <summary>
        /// Called before the container exists, this creates it without the default registrations,
        /// and a later Container access will not add them.
        /// </summary>
        public static void RegisterType<T>()
        {
            if (container == null)
            {
                container = new UnityContainer();
            }

            IUnityContainer registeredType = container.RegisterType<T>();
        }
    }
}
