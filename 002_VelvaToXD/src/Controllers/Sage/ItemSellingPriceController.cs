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
        /// Static, with the signature ChangesController calls. The sale prices of the items created
        /// or changed since SinceDate, mapped by a profile that skips the items' stock, as
        /// ItemController.GetList builds one, since only the prices are kept.
        /// </summary>
        public static List<Core.Models.SalePrice> Changes(ISmartApp smartApp, DateTime SinceDate)
        {
            return new RepositoriesMappingProfileController { ItemSkipStock = true }
                .MapChanges<XDPeople.Entities.ItemBE, Core.Models.Item>(XDPeople.Utils.GlobalVars.GlobalListItemBE, x => x.DtAlt, SinceDate)
                .SelectMany(item => item.SalePrices).ToList();
        }
    }
}
