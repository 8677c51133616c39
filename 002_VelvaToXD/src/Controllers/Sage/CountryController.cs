/*
 * Reads and writes countries. Reads use the cached list GlobalVars.GlobalListCountries and map its
 * XConfigCountryBE entries to Country models with the shared AutoMapper profile. Post and Patch
 * map the incoming Country to XConfigCountryBE and hand it to DataOperationsManager.Save with a
 * TaxCountryProvider over this controller's database clone. Delete hands the cached entity to
 * DataOperationsManager.Delete. Every existence check looks only at the cached list, comparing
 * KeyId with the requested id or with obj.CountryID, and nothing here updates that list after a
 * write. Changes is static and serves change queries from the same list.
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
    public class CountryController
    {
        readonly ISmartApp SmartApp;
        readonly DbUniversal _DbContext;
        private static string Entity { get { return typeof(VelvaTo.Core.Models.Country).Name; } }

        public CountryController(ISmartApp smartApp)
        {
            SmartApp = smartApp;

            // Post, Patch and Delete each build their TaxCountryProvider over this clone.
            _DbContext = Db.CurrentDatabase.Clone();
        }

        public SmartResponse GetList(List<EntityFilterCondition> filters = null)
        {
            try
            {
                var data = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper()
                    .Map<IEnumerable<VelvaTo.Core.Models.Country>>(GlobalVars.GlobalListCountries);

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

        public SmartResponse Get(string id)
        {
            try
            {
                // The lookup key is KeyId, compared with the string id; Get and Delete use the
                // same rule.
                if (!GlobalVars.GlobalListCountries.Any(a => a.KeyId == id))
                {
                    return new SmartResponse().NotFound(Entity, id.ToString());
                }

                var country = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper()
                    .Map<VelvaTo.Core.Models.Country>(GlobalVars.GlobalListCountries.FirstOrDefault(fod => fod.KeyId == id));

                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = country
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

        public SmartResponse Post(VelvaTo.Core.Models.Country obj)
        {
            try
            {
                // Mapping runs before the duplicate check, so a model that fails to map ends in
                // the catch with PostFailed rather than an "already exists" reply.
                var countryBE = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<XConfigCountryBE>(obj);

                // Duplicate rule: an existing cached entry whose KeyId equals the posted CountryID
                // blocks the insert before any database call.
                if (GlobalVars.GlobalListCountries.Any(a => a.KeyId == obj.CountryID))
                {
                    return new SmartResponse().PostFailedObjectAlreadyExists(Entity, "");
                }

                // A false result from Save becomes a failure with an empty message. Post passes
                // true as Save's third argument, while Patch passes false.
                if (!DataOperationsManager.Save(new TaxCountryProvider(_DbContext), countryBE, true))
                {
                    return new SmartResponse().PostFailed(Entity, "");
                }

                // The response echoes the posted model, not a value read back from the database.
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

        public SmartResponse Patch(VelvaTo.Core.Models.Country obj)
        {
            try
            {
                var countryBE = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<XConfigCountryBE>(obj);

                // Patch's existence check is the reverse of Post's: CountryID must already be in
                // the cached list.
                if (!GlobalVars.GlobalListCountries.Any(a => a.KeyId == obj.CountryID))
                {
                    // The not-found message reports the mapped entity's Id, not the incoming
                    // CountryID.
                    return new SmartResponse().NotFound(Entity, countryBE.Id.ToString());
                }

                if (!DataOperationsManager.Save(new TaxCountryProvider(_DbContext), countryBE, false))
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
                // Unlike Post, this catch returns the failure without logging.
                return new SmartResponse().PatchFailed(Entity, obj.CountryID.ToString(), e.Message);
            }
        }

        public SmartResponse Delete(string id)
        {
            try
            {
                if (!GlobalVars.GlobalListCountries.Any(a => a.KeyId == id))
                {
                    return new SmartResponse().NotFound(Entity, id.ToString());
                }

                // The cached entity instance itself is handed to Delete, so Any having succeeded
                // means it is not null here.
                var country = GlobalVars.GlobalListCountries.FirstOrDefault(fod => fod.KeyId == id);

                if (!DataOperationsManager.Delete(new TaxCountryProvider(_DbContext), country))
                {
                    return new SmartResponse().PostFailed(Entity, "");
                }

                // A successful delete returns status only, with no Data.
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

        /// <summary>The countries created or changed since SinceDate (read by ChangesController).</summary>
        public static List<VelvaTo.Core.Models.Country> Changes(ISmartApp smartApp, DateTime SinceDate)
        {
            // DtAlt is the field handed to MapChanges as each country's change timestamp, and only
            // the cached list is read.
            return smartApp.SageControllers.RepositoriesMappingProfile.MapChanges<XConfigCountryBE, VelvaTo.Core.Models.Country>(GlobalVars.GlobalListCountries, x => x.DtAlt, SinceDate);
        }
    }
}
