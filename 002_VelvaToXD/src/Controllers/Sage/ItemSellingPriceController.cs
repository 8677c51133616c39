using AutoMapper;
using NLog;
using VelvaTo.XD.Interfaces;
using System;
using System.Collections.Generic;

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
        /// Static, so it ignores the instance's SmartApp and uses the passed smartApp. SinceDate is
        /// not yet read, so the result is always an empty list.
        /// </summary>
        public static List<Core.Models.SalePrice> Changes(ISmartApp smartApp, DateTime SinceDate)
        {
            List<Core.Models.SalePrice> allLocalChanges = new List<Core.Models.SalePrice>();
            
            // The mapper is created but not yet used.
            IMapper Mapper = smartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper();

            return allLocalChanges;
        }
    }
}
