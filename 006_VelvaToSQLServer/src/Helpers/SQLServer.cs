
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
        /// The argument is only cast, never read; a value that is not a SmartApp throws
        /// InvalidCastException before the fixed result is returned.
        /// </summary>
        public static SmartApp.SageProduct GetSageProduct(VelvaTo.SQLServer.Interfaces.ISmartApp smartAppInterface)
        {
            SmartApp smartApp = (SmartApp)smartAppInterface;
            return SmartApp.SageProduct.SQLServerGC;
        }
    }
}
