/*
 * Serves list, lookup, insert, update and delete requests for families. Reads come from the shared
 * collection GlobalVars.GlobalListItemGroups, and writes go through DataOperationsManager with an
 * ItemGroupProvider. Reads map stored ItemGroupBE records to Family with a mapper built from the
 * RepositoriesMappingProfile configuration on each call, and writes map the incoming Family back
 * to ItemGroupBE. Every method catches exceptions and returns a failed SmartResponse instead of
 * throwing, and only Get and Post log first. The static Changes method builds a change list
 * without needing an instance.
 */
using VelvaTo.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using XDPeople.Configuration;
using XDPeople.Entities;
using XDPeople.Framework;
using VelvaTo.XD.Interfaces;
using XDPeople.Data;
using XDPeople.Data.Providers;
using XDPeople.Utils;
using AutoMapper;

namespace VelvaTo.XD.Controllers.Sage
{
    public class FamiliesController
    {
        private ISmartApp SmartApp;
        /// <summary>
        /// Type name used as the entity label in every failure response built below.
        /// </summary>
        private static string Entity => typeof(Family).Name;
        private readonly DbUniversal _DbContext;

        public FamiliesController(ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
            // Each controller instance keeps its own clone of the current database, and every
            // provider built in Post, Patch and Delete is given this clone.
            _DbContext = Db.CurrentDatabase.Clone();
        }

        /// <summary>
        /// Gets all the Families.
        /// </summary>
        /// <returns>Families.</returns>
        public SmartResponse GetList(List<EntityFilterCondition> filters = null)
        {
            try
            {
                // The whole collection is mapped to Family before any filter is applied, with a
                // fresh mapper created for this call.
                var families = this.SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<IEnumerable<Family>>(GlobalVars.GlobalListItemGroups);
                // Filtering is done by the GetList extension over the mapped sequence, with null
                // filters passed through unchanged; if the extension returns null, the response
                // still has status OK with null Data.
                return new SmartResponse { Status = HttpStatusCode.OK, Data = families.GetList(filters)?.Data };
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
                // Existence is checked first so that a missing id returns NotFound rather than
                // mapping the null that FirstOrDefault would give.
                if (!GlobalVars.GlobalListItemGroups.Any(a => a.Id == id))
                {
                    return new SmartResponse().NotFound(Entity, id.ToString());
                }
                var family = this.SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<Family>(GlobalVars.GlobalListItemGroups.FirstOrDefault(fod => fod.Id == id));

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = family
                };
            }
            catch (Exception ex)
            {
                // The log text joins the message, the inner exception's message (empty when there
                // is none) and the stack trace, and it is logged together with the exception
                // object.
                string Error = "Message: " + ex.Message + ". InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + ". StackTrace: " + ex.StackTrace + ".";
                this.SmartApp.Logger.Error(ex, Error);
                return new SmartResponse().GetFailed(Entity, id.ToString(), ex.Message);
            }
        }


        /// <summary>
        /// Adds a new Item.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>SmartResponse.</returns>
        public SmartResponse Post(Family obj)
        {
            try
            {
                var newItem = this.SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<ItemGroupBE>(obj);
                // Mapping runs before this duplicate check, so a mapping exception is reported
                // through the catch as PostFailed even when the FamilyID already exists among the
                // stored Ids.
                if (GlobalVars.GlobalListItemGroups.Any(a => a.Id == obj.FamilyID))
                {
                    return new SmartResponse().PostFailedObjectAlreadyExists(Entity, "");
                }
                else
                {
                    ///Save
                    if (!DataOperationsManager.Save(new ItemGroupProvider(_DbContext), newItem, true))
                    {
                        // Reached when Save, called with true here and with false in Patch,
                        // returns false; the response gives no reason.
                        return new SmartResponse().PostFailed(Entity, "");
                    }
                }

                // On success the caller's own Family is echoed back, not a reloaded record.
                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = obj
                };
            }
            catch (Exception ex)
            {
                string Error = "Message: " + ex.Message + ". InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + ". StackTrace: " + ex.StackTrace + ".";
                this.SmartApp.Logger.Error(ex, Error);
                return new SmartResponse().PostFailed(Entity, ex.Message);
            }
        }


        /// <summary>
        /// Edits a Family.
        /// </summary>
        /// <param name="obj">Family.</param>
        /// <returns>Result.</returns>
        public SmartResponse Patch(Family obj)
        {
            try
            {
                var newItem = this.SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<ItemGroupBE>(obj);
                if (!GlobalVars.GlobalListItemGroups.Any(a => a.Id == obj.FamilyID))
                {
                    // The NotFound label uses the Id of the mapped entity, while the check above
                    // used the incoming FamilyID.
                    return new SmartResponse().NotFound(Entity, newItem.Id.ToString());
                }
                else
                {
                    ///Save
                    if (!DataOperationsManager.Save(new ItemGroupProvider(_DbContext), newItem, false))
                    {
                        return new SmartResponse().PostFailed(Entity, "");
                    }
                }

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = obj
                };
            }
            catch (Exception ex)
            {
                // Any failure here, including one from mapping, is reported as PatchFailed
                // labelled with the incoming FamilyID.
                return new SmartResponse().PatchFailed(Entity, obj.FamilyID.ToString(), ex.Message);
            }
        }

        /// <summary>
        /// Deletes a family by id.
        /// </summary>
        /// <param name="id">Family identifier.</param>
        /// <returns>Result.</returns>
        public SmartResponse Delete(int id)
        {
            try
            {
                if (!GlobalVars.GlobalListItemGroups.Any(a => a.Id == id))
                {
                    return new SmartResponse().NotFound(Entity, id.ToString());
                }
                // The stored ItemGroupBE is passed to Delete directly, not a mapped copy.
                var currentItem = GlobalVars.GlobalListItemGroups.FirstOrDefault(fod => fod.Id == id);
                /// Delete para el provider ItemGroup
                if (!DataOperationsManager.Delete(new ItemGroupProvider(_DbContext), currentItem))
                {
                    return new SmartResponse().PostFailed(Entity, "");
                }
                // A successful delete carries no Data.
                return new SmartResponse
                {
                    Status = HttpStatusCode.OK
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().DeleteFailed(Entity, id.ToString(), ex.Message);
            }
        }

        /// <summary>The families created or changed since SinceDate (read by ChangesController).</summary>
        public static List<Family> Changes(ISmartApp smartApp, DateTime SinceDate)
        {
            // MapChanges receives the whole collection, the DtAlt selector and the cut-off, and
            // does the date comparison itself.
            return smartApp.SageControllers.RepositoriesMappingProfile.MapChanges<ItemGroupBE, Family>(GlobalVars.GlobalListItemGroups, x => x.DtAlt, SinceDate);
        }
    }
}
