/*
 * Reports warehouses changed since a given date by mapping the global warehouse list into Core
 * models.
 */
using System;
using System.Collections.Generic;

using AutoMapper;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using VelvaTo.Core.Extensions;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;

namespace VelvaTo.XD.Controllers.Sage
{
    /// <summary>
    /// Stocks & Warehouses
    /// </summary>
    public class WarehouseController
    {
        #region variaveis

        private VelvaTo.XD.Interfaces.ISmartApp SmartApp;
        private static string Entity => typeof(Core.Models.Warehouse).Name;

        #endregion

        #region construtor
        public WarehouseController(VelvaTo.XD.Interfaces.ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
        }
        #endregion

        #region public
        /// <summary>The warehouses created or changed since SinceDate (read by ChangesController).</summary>
        public static List<Core.Models.Warehouse> Changes(VelvaTo.XD.Interfaces.ISmartApp smartApp, DateTime SinceDate)
        {
            // Compares each entry of the global warehouse list by its DtAlt against SinceDate and
            // maps the matches to Core warehouses through the shared mapping profile. The exact
            // comparison is made inside MapChanges.
            return smartApp.SageControllers.RepositoriesMappingProfile.MapChanges<XDPeople.Entities.WarehouseBE, Core.Models.Warehouse>(XDPeople.Utils.GlobalVars.GlobalListWarehouses, x => x.DtAlt, SinceDate);
        }
        #endregion

    }
}
