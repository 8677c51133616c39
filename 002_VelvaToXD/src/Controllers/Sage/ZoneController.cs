/*
 * Reads and writes zones. Reads use the cached GlobalVars.GlobalListRegions entries, mapped to
 * Zone models by the shared AutoMapper profile. Post and Patch map an incoming Zone to
 * XConfigRegionBE and save it through DataOperationsManager with a TaxRegionProvider over this
 * controller's database clone, and Delete removes the cached entity the same way. Existence is
 * judged only against the cached list by integer Id, compared with the requested id or with
 * obj.ZoneID, and no write here refreshes that list.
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
using XDPeople.Framework;
using XDPeople.Utils;

namespace VelvaTo.XD.Controllers.Sage
{
    public class ZoneController
    {
        readonly ISmartApp SmartApp;
        readonly DbUniversal _DbContext;
        private static string Entity { get { return typeof(VelvaTo.Core.Models.Zone).Name; } }

        public ZoneController(ISmartApp smartApp)
        {
            SmartApp = smartApp;

            // The TaxRegionProvider instances created by the write methods are built over this
            // clone.
            _DbContext = Db.CurrentDatabase.Clone();
        }

        public SmartResponse GetList(List<EntityFilterCondition> filters = null)
        {
            try
            {
                var data = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper()
                    .Map<IEnumerable<VelvaTo.Core.Models.Zone>>(GlobalVars.GlobalListRegions);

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
                // Regions are keyed by integer Id, whereas countries use a string KeyId.
                if (!GlobalVars.GlobalListRegions.Any(a => a.Id == id))
                {
                    return new SmartResponse().NotFound(Entity, id.ToString());
                }

                var zone = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper()
                    .Map<VelvaTo.Core.Models.Zone>(GlobalVars.GlobalListRegions.FirstOrDefault(fod => fod.Id == id));

                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = zone
                };
            }
            catch (Exception e)
            {
                string msg = "Message: " + e.Message +
                    ". InnerException: " + (e.InnerException != null ? e.InnerException.Message : String.Empty) +
                    ". StackTrace: " + e.StackTrace + ".";
                SmartApp.Logger.Error(e, msg);

                return new SmartResponse().GetFailed(Entity, id.ToString(), e.Message);
            }
        }

        public SmartResponse Post(VelvaTo.Core.Models.Zone obj)
        {
            try
            {
                // Mapping happens before the duplicate check, so a mapping exception ends in
                // PostFailed through the catch.
                var regionBE = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<XConfigRegionBE>(obj);

                // An existing cached region with Id equal to ZoneID blocks the insert before the
                // database is touched.
                if (GlobalVars.GlobalListRegions.Any(a => a.Id == obj.ZoneID))
                {
                    return new SmartResponse().PostFailedObjectAlreadyExists(Entity, "");
                }

                // A false result from Save yields a failure with an empty message. Post passes
                // true as the third argument, while Patch passes false.
                if (!DataOperationsManager.Save(new TaxRegionProvider(_DbContext), regionBE, true))
                {
                    return new SmartResponse().PostFailed(Entity, "");
                }

                // The posted model is echoed back unchanged as Data.
                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = obj
                };
            }
            catch (Exception e)
            {
                string msg = "Message: " + e.Message +
                    ". InnerException: " + (e.InnerException != null ? e.InnerException.Message : String.Empty) +
                    ". StackTrace: " + e.StackTrace + ".";
                SmartApp.Logger.Error(e, msg);

                return new SmartResponse().PostFailed(Entity, e.Message);
            }
        }

        public SmartResponse Patch(VelvaTo.Core.Models.Zone obj)
        {
            try
            {
                var regionBE = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<XConfigRegionBE>(obj);

                // The reverse of Post's check: the ZoneID must already be in the cached list for
                // an update to proceed.
                if (!GlobalVars.GlobalListRegions.Any(a => a.Id == obj.ZoneID))
                {
                    // The not-found message uses the mapped region's Id rather than ZoneID.
                    return new SmartResponse().NotFound(Entity, regionBE.Id.ToString());
                }

                if (!DataOperationsManager.Save(new TaxRegionProvider(_DbContext), regionBE, false))
                {
                    return new SmartResponse().PostFailed(Entity, "");
                }

                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = obj
                };
            }
            catch (Exception e)
            {
                // This catch does not log, unlike Post and Get.
                return new SmartResponse().PatchFailed(Entity, obj.ZoneID.ToString(), e.Message);
            }
        }

        public SmartResponse Delete(int id)
        {
            try
            {
                if (!GlobalVars.GlobalListRegions.Any(a => a.Id == id))
                {
                    return new SmartResponse().NotFound(Entity, id.ToString());
                }

                // Non-null because the Any check above has just passed; the cached instance itself
                // is passed to Delete.
                var region = GlobalVars.GlobalListRegions.FirstOrDefault(fod => fod.Id == id);

                if (!DataOperationsManager.Delete(new TaxRegionProvider(_DbContext), region))
                {
                    return new SmartResponse().PostFailed(Entity, "");
                }

                // A successful delete returns only the status, with no Data.
                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK
                };
            }
            catch (Exception e)
            {
                return new SmartResponse().DeleteFailed(Entity, id.ToString(), e.Message);
            }
        }
    }
}
