using AutoMapper;
using NLog;
using VelvaTo.XD.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelvaTo.XD.Controllers.Sage
{
    public class ItemSellingPriceController
    {
        private ISmartApp SmartApp;

        private static string Entity { get { return typeof(Core.Models.SalePrice).Name; } }

        public ItemSellingPriceController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        /// <summary>
        /// Static, so it ignores the instance's SmartApp and uses the passed smartApp. The sale
        /// prices of the items created or changed since SinceDate (read by ChangesController).
        /// </summary>
        public static List<Core.Models.SalePrice> Changes(ISmartApp smartApp, DateTime SinceDate)
        {
            return smartApp.SageControllers.RepositoriesMappingProfile.MapChanges<XDPeople.Entities.ItemBE, Core.Models.Item>(XDPeople.Utils.GlobalVars.GlobalListItemBE, x => x.DtAlt, SinceDate)
                .SelectMany(item => item.SalePrices).ToList();
        }
    }
}
