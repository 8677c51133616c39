/*
 * Holds one process-wide app instance, set at startup and read by the web controllers.
 */
using VelvaTo.Core.Interfaces;

namespace GalroVan.Universal
{
    public static class Shared
    {
        private static ISmartApp Cashless;

        public static ISmartApp SmartApp
        {
            get => Cashless;
            set => Cashless = value;
        }
    }
}
