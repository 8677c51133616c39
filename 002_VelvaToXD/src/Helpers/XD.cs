/*
 * Maps an XD SmartApp to its Sage product.
 */
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;

namespace VelvaTo.XD.Helpers
{
    /// <summary>
    /// Helper methods for the XD product
    /// </summary>
    public static class XD
    {
        public static VelvaTo.Core.SmartApp.SageProduct GetSageProduct(ISmartApp smartAppInterface)
        {
            // Every call returns XDGC. A non-null argument that is not a VelvaTo.XD.SmartApp
            // throws InvalidCastException here.
            var smartApp = (VelvaTo.XD.SmartApp)smartAppInterface;
            return VelvaTo.Core.SmartApp.SageProduct.XDGC;
        }
    }
}
