/*
 * Handles list, lookup, insert, update and delete requests for units of measure over the shared
 * collection GlobalVars.GlobalListItemUnit. Writes go through DataOperationsManager with an
 * ItemUnitProvider built on this instance's cloned database, and a mapper created per call
 * converts between ItemUnitBE and UnitOfMeasure. Get and Delete look a unit up by its integer Id.
 * Post and Patch instead compare the Id's text with the incoming UnitOfMeasureID string.
 * Exceptions become failed responses; Get and Post log only the composed message text, without the
 * exception object.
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
    public class UnitOfMeasureController
    {
        private ISmartApp SmartApp;
        /// <summary>
        /// Type name used as the label in each failure response.
        /// </summary>
        private static string Entity => typeof(UnitOfMeasure).Name;
        private readonly DbUniversal _DbContext;

        public UnitOfMeasureController(ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
            // The cloned database is shared by every provider this instance creates, so one
            // controller's writes all use the same connection object.
            _DbContext = Db.CurrentDatabase.Clone();
        }

        public SmartResponse GetList()
        {
            try
            {
                // Unlike the family list, no filters are applied: the whole mapped collection is
                // returned.
                var itemUnits = this.SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<IEnumerable<UnitOfMeasure>>(GlobalVars.GlobalListItemUnit);
                return new SmartResponse { Status = HttpStatusCode.OK, Data = itemUnits };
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
                // Existence is checked before mapping so that an unknown id gives NotFound rather
                // than mapping the null from FirstOrDefault.
                if (!GlobalVars.GlobalListItemUnit.Any(a => a.Id == id))
                {
                    return new SmartResponse().NotFound(Entity, id.ToString());
                }
                var unitOfMeasure = this.SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<UnitOfMeasure>(GlobalVars.GlobalListItemUnit.FirstOrDefault(fod => fod.Id == id));

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = unitOfMeasure
                };
            }
            catch (Exception ex)
            {
                // Message, inner message (empty when absent) and stack trace are joined into one
                // string, which is the only thing logged here.
                string Error = "Message: " + ex.Message + ". InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + ". StackTrace: " + ex.StackTrace + ".";
                this.SmartApp.Logger.Error(Error);
                return new SmartResponse().GetFailed(Entity, id.ToString(), ex.Message);
            }
        }

        public SmartResponse Post(UnitOfMeasure obj)
        {
            try
            {
                var newItem = this.SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<ItemUnitBE>(obj);
                // Matching is by text, so a UnitOfMeasureID of "7" finds Id 7, but "07" or " 7"
                // does not and is treated as new.
                if (GlobalVars.GlobalListItemUnit.Any(a => a.Id.ToString() == obj.UnitOfMeasureID))
                {
                    return new SmartResponse().PostFailedObjectAlreadyExists(Entity, "");
                }
                else
                {
                    ///Save
                    if (!DataOperationsManager.Save(new ItemUnitProvider(_DbContext), newItem, true))
                    {
                        // Reached when Save, called with true for an insert here and with false
                        // for an update in Patch, returns false; no cause is passed on.
                        return new SmartResponse().PostFailed(Entity, "");
                    }
                }

                // The response echoes the request object unchanged, not the saved ItemUnitBE.
                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = obj
                };
            }
            catch (Exception ex)
            {
                string Error = "Message: " + ex.Message + ". InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + ". StackTrace: " + ex.StackTrace + ".";
                this.SmartApp.Logger.Error(Error);
                return new SmartResponse().PostFailed(Entity, ex.Message);
            }
        }

        public SmartResponse Patch(UnitOfMeasure obj)
        {
            try
            {
                var newItem = this.SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<ItemUnitBE>(obj);
                // Same string comparison as Post, so an update proceeds only when UnitOfMeasureID
                // is exactly the text of an existing Id.
                if (!GlobalVars.GlobalListItemUnit.Any(a => a.Id.ToString() == obj.UnitOfMeasureID))
                {
                    // The NotFound label is the mapped entity's Id, not the raw UnitOfMeasureID
                    // string.
                    return new SmartResponse().NotFound(Entity, newItem.Id.ToString());
                }
                else
                {
                    ///Save
                    if (!DataOperationsManager.Save(new ItemUnitProvider(_DbContext), newItem, false))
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
                // Failures, including mapping errors raised before the existence check, are
                // reported as PatchFailed without being logged.
                return new SmartResponse().PatchFailed(Entity, obj.UnitOfMeasureID.ToString(), ex.Message);
            }
        }

        /// <summary>
        /// Deletes a unit of measure by id.
        /// </summary>
        /// <param name="id">Unit of measure identifier.</param>
        /// <returns>Result.</returns>
        public SmartResponse Delete(int id)
        {
            try
            {
                if (!GlobalVars.GlobalListItemUnit.Any(a => a.Id == id))
                {
                    return new SmartResponse().NotFound(Entity, id.ToString());
                }
                // The stored ItemUnitBE instance itself is passed to Delete.
                var currentItem = GlobalVars.GlobalListItemUnit.FirstOrDefault(fod => fod.Id == id);
                /// Delete para el provider ItemUnit
                if (!DataOperationsManager.Delete(new ItemUnitProvider(_DbContext), currentItem))
                {
                    return new SmartResponse().PostFailed(Entity, "");
                }
                // A successful delete returns status OK with no Data.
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

    }
}
