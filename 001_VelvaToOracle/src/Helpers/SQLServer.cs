/*
 * Maps a SmartApp to its Sage product; as written, the result is SQLServerGC for every input.
 */
using VelvaTo.Oracle.Interfaces;

namespace VelvaTo.Oracle.Helpers
{
    public static class SQLServer
    {
        public static SmartApp.SageProduct GetSageProduct(ISmartApp smartAppInterface)
        {
            var smartApp = (SmartApp) smartAppInterface;
            return SmartApp.SageProduct.SQLServerGC;
        }
    }
}
