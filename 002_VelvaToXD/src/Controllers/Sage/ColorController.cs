/*
 * Serves colour records built from the cached item list in GlobalVars.GlobalListItemBE, and never
 * writes anything. Each call gathers the values of every attribute whose name matches one of
 * Global.Vars.ColorKeywords, ignoring case. AutoMapper, configured by the shared SageControllers
 * mapping profile, turns those values into Color models, which are returned in a SmartResponse.
 * GetList passes the optional filters on to the mapped sequence, and Get picks one value by Id.
 * Exceptions become failure responses, and only Get logs them.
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
    public class ColorController
    {
        readonly ISmartApp SmartApp;
        readonly DbUniversal _DbContext;
        /// <summary>
        /// Entity name passed to every failure helper; typeof(...).Name gives "Color".
        /// </summary>
        private static string Entity { get { return typeof(VelvaTo.Core.Models.Color).Name; } }

        public ColorController(ISmartApp smartApp)
        {
            SmartApp = smartApp;

            _DbContext = Db.CurrentDatabase.Clone();
        }

        public SmartResponse GetList(List<EntityFilterCondition> filters = null)
        {
            try
            {
                // Flattens item attributes and keeps those named like a colour keyword, so "COLOR"
                // matches a keyword "color". All their values are then joined; nothing removes a
                // value that occurs under several items.
                var _attributValuesList = GlobalVars.GlobalListItemBE
                    .SelectMany(item => item.AttributeInfo.Attributes)
                    .Where(attr => Global.Vars.ColorKeywords.Any(keyword => attr.Name.Equals(keyword, StringComparison.OrdinalIgnoreCase)))
                    .SelectMany(attr => attr.Values) // Obtiene todos los valores de los atributos
                    .ToList();

                // A new mapper is created from the profile's configuration on each call, and the
                // result is not cached.
                var data = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper()
                    .Map<IEnumerable<VelvaTo.Core.Models.Color>>(_attributValuesList);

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
                    .Where(attr => Global.Vars.ColorKeywords.Any(keyword => attr.Name.Equals(keyword, StringComparison.OrdinalIgnoreCase)))
                    .SelectMany(attr => attr.Values) // Obtiene todos los valores de los atributos
                    .ToList();

                // Where is deferred, so Any and FirstOrDefault each rescan the list. Once Any is
                // true, FirstOrDefault returns a value, and it is the first one if several share
                // the Id.
                var attributeValue = _attributValuesList.Where(a => a.Id == id);

                if (!attributeValue.Any())
                {
                    return new SmartResponse().NotFound(Entity, id.ToString());
                }

                var color = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper()
                    .Map<VelvaTo.Core.Models.Color>(attributeValue.FirstOrDefault(fod => fod.Id == id));

                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = color
                };
            }
            catch (Exception e)
            {
                // Builds one log line from the message, the inner exception message (empty if
                // none) and the stack trace.
                string msg = "Message: " + e.Message +
                    ". InnerException: " + (e.InnerException != null ? e.InnerException.Message : String.Empty) +
                    ". StackTrace: " + e.StackTrace + ".";
                SmartApp.Logger.Error(e, msg);

                return new SmartResponse().GetFailed(Entity, id.ToString(), e.Message);
            }
        }
    }
}
