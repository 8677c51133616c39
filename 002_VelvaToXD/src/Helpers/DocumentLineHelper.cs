/*
 * Derives a line's volume count from a quantity, falling back to one.
 */
using VelvaTo.Core.Models;
using System;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using VelvaTo.Core.Services.FiscalServices;

namespace VelvaTo.XD.Helpers
{
    public static class DocumentLineHelper
    {
        public const decimal DefaultVolumeCount = 1;
        /// <summary>
        /// Finite positive values pass through, so 2.5 gives 2.5m, while 0, negatives and NaN give
        /// 1. A double above decimal's range throws OverflowException.
        /// </summary>
        public static decimal GetVolumeCount(double quantity4)
        {
            if (!Double.IsNaN(quantity4) && !double.IsInfinity(quantity4) && quantity4 > 0)
            {
                return (decimal)quantity4;
            }
            else
            {
                return DefaultVolumeCount;
            }
        }
    }
}
