using SmartApp;

using VelvaTo.SQLServer.Interfaces;

using SmartSettings;


using VelvaTo.Core.Helpers;
using VelvaTo.Core.Interfaces;
using VelvaTo.SQLServer.Services;
using SmartSettings.Win32;

namespace VelvaTo.SQLServer.Helpers
{
    public static class SQLServer
    {
        /// <summary>
        /// The argument is only cast, never read; a value that is not a SmartApp.SmartApp throws
        /// InvalidCastException before the fixed result is returned.
        /// </summary>
        public static SageProduct GetSageProduct(VelvaTo.SQLServer.Interfaces.ISmartApp smartAppInterface)
        {
            SmartApp.SmartApp smartApp = (SmartApp.SmartApp)smartAppInterface;
            return SageProduct.SQLServerGC;
        }
    }
}
