/*
 * Serves size records from the cached item list in GlobalVars.GlobalListItemBE and never writes.
 * It gathers the values of every attribute whose name matches one of Global.Vars.SizeKeywords,
 * ignoring case, and maps them to Size models with the shared AutoMapper profile. GetList passes
 * the optional filters on to the mapped sequence, and Get picks one value by Id. Exceptions become
 * failure responses, and only Get logs them.
 */
using AutoMapper;
using VelvaTo.Core.Extensions;
using VelvaTo.Core.Models;
using VelvaTo.Core.Models.Internal;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using XDPeople.Data;
using XDPeople.Entities;
using XDPeople.Utils;

namespace VelvaTo.XD.Controllers.Sage
{
    public class SizeController
    {
        readonly ISmartApp SmartApp;
        readonly DbUniversal _DbContext;
        /// <summary>
        /// Entity name for failure helpers; evaluates to "Size".
        /// </summary>
        private static string Entity { get { return typeof(VelvaTo.Core.Models.Size).Name; } }

        public SizeController(ISmartApp smartApp)
        {
            SmartApp = smartApp;

            _DbContext = Db.CurrentDatabase.Clone();
        }

        public SmartResponse GetList(List<EntityFilterCondition> filters = null)
        {
            try
            {
                // Keeps attributes named like a size keyword in any letter case, for example
                // "SIZE" against "size", then joins all their values without removing repeats.
                var _attributValuesList = GlobalVars.GlobalListItemBE
                   .SelectMany(item => item.AttributeInfo.Attributes)
                   .Where(attr => Global.Vars.SizeKeywords.Any(keyword => attr.Name.Equals(keyword, StringComparison.OrdinalIgnoreCase)))
                   .SelectMany(attr => attr.Values) // Obtiene todos los valores de los atributos
                   .ToList();

                // A fresh mapper from the shared profile's configuration is created on every call.
                var data = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<IEnumerable<VelvaTo.Core.Models.Size>>(_attributValuesList);

                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = data.GetList(filters)?.Data,
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().GetFailed(Entity, ex.Message);
            }
        }

        public SmartResponse Get(int id)
        {
            try
            {
                var _attributValuesList = GlobalVars.GlobalListItemBE
                    .SelectMany(item => item.AttributeInfo.Attributes)
                    .Where(attr => Global.Vars.SizeKeywords.Any(keyword => attr.Name.Equals(keyword, StringComparison.OrdinalIgnoreCase)))
                    .SelectMany(attr => attr.Values) // Obtiene todos los valores de los atributos
                    .ToList();

                // Deferred query, scanned again by Any and by FirstOrDefault; when several values
                // share the Id, the first one is mapped.
                var attributeValue = _attributValuesList.Where(a => a.Id == id);

                if (!attributeValue.Any())
                {
                    return new SmartResponse().NotFound(Entity, id.ToString());
                }

                var size = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<VelvaTo.Core.Models.Size>(attributeValue.FirstOrDefault(fod => fod.Id == id));

                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = size
                };
            }
            catch (Exception e)
            {
                // The log line joins the message, the inner exception message (empty when absent)
                // and the stack trace.
                string msg = "Message: " + e.Message +
                    ". InnerException: " + (e.InnerException != null ? e.InnerException.Message : String.Empty) +
                    ". StackTrace: " + e.StackTrace + ".";
                SmartApp.Logger.Error(e, msg);

                // Get's failure response carries the requested id, while GetList's carries only
                // the message.
                return new SmartResponse().GetFailed(Entity, id.ToString(), e.Message);
            }
        }
    }
}
