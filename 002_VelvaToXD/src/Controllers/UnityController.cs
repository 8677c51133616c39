using VelvaTo.Core;
using VelvaTo.Core.Email;
using VelvaTo.XD.Interfaces;
using VelvaTo.XD.Utilities;
using VelvaTo.XD.Views.Component;
using Unity;
using Unity.Lifetime;

namespace VelvaTo.XD.Controllers
{
    public static class UnityController
    {
        private static IUnityContainer container;
        public static ISmartApp SmartApp { get; set; }


        public static IUnityContainer Container
        {
            get
            {
                // The container is built on first access with no locking, so concurrent first
                // calls could each create and register one.
                if(container == null)
                {
                    container = new UnityContainer();
                    RegisterTypes(container);
                }

                return container;
            }
        }
        
        public static void RegisterTypes()
        {
            if (container == null)
            {
                container = new UnityContainer();
                RegisterTypes(container);
            }
        }

        public static void RegisterTypes(IUnityContainer container)
        {            
            container.RegisterType<ISmartApp, SmartApp>(new ContainerControlledLifetimeManager());

            // The registered instance is whatever SmartApp holds at that moment, so it must be set
            // before the container is first touched. Registered after the type mapping for the
            // same interface, it is the one Unity keeps, so ISmartApp resolves to the running app.
            container.RegisterInstance<ISmartApp>(SmartApp);

            // ------------------------ CUSTOM ------------------------
            container.RegisterType<ComboBox>();
            container.RegisterType<HTTPUtility>();
        }

        public static void RegisterType<T>()
        {
            if (container == null)
            {
                container = new UnityContainer();
                RegisterTypes(container);
            }
            container.RegisterType<T>();
        }
    }
}
