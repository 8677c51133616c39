using SmartApp;
using VelvaTo.Oracle.Interfaces;

namespace VelvaTo.Oracle.Helpers
{
    public static class SQLServer
    {
        /// <summary>
        /// Returns SQLServerGC for any argument; the argument is only cast.
        /// </summary>
        public static SageProduct GetSageProduct(ISmartApp smartAppInterface)
        {
            var smartApp = (SmartApp.SmartApp) smartAppInterface;
            return SmartApp.SageProduct.SQLServerGC;
        }
    }
}
