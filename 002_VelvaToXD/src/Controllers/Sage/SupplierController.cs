/*
 * Serves supplier requests over the shared XDPeople entity store, where suppliers are the entities
 * flagged IsSuplier. Reads use GlobalVars.GlobalListEntity or GlobalVars.GlobalDictionaryEntities,
 * keyed by the id as a string. Writes go through DataOperationsManager and an EntityProvider on a
 * database context cloned at construction, and conversions between Supplier and Entity come from
 * the RepositoriesMappingProfile. Patch can optionally save the cached entity instead of the
 * freshly mapped one. Every method returns failures as SmartResponse values, and Get and Post also
 * log the exception object.
 */
using AutoMapper;
using Newtonsoft.Json.Serialization;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Controllers.Sage;
using VelvaTo.XD.Extensions;
using System;
using System.Linq;
using System.Net;
using XDPeople.Data;
using XDPeople.Entities;
using XDPeople.Framework;
using Entity = XDPeople.Entities.Entity;
using EntityProvider = XDPeople.Data.EntityProvider;
using MapperConfiguration = AutoMapper.MapperConfiguration;
using GlobalVars = XDPeople.Utils.GlobalVars;
using VelvaTo.XD.Interfaces;
using Supplier = VelvaTo.Core.Models.Supplier;

namespace VelvaTo.XD.Controllers.Sage
{
    public class SupplierController
    {
        private readonly ISmartApp SmartApp;
        static string Entity { get { return typeof(Supplier).Name; } }
        /// <summary>
        /// Set from Db.CurrentDatabase.Clone() in the constructor and shared by every
        /// EntityProvider this instance creates.
        /// </summary>
        private readonly DbUniversal _DbContext;

        public SupplierController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
            this._DbContext = Db.CurrentDatabase.Clone();
        }

        public SmartResponse GetList()
        {
            try
            {
                // Filters on IsSuplier before mapping with a plain mapper, so unlike the customer
                // list this method takes no filter argument and does not use MapListSafe.
                var _suppliersSmartEntities = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration
                    .CreateMapper().Map<System.Collections.Generic.IEnumerable<Supplier>>(
                        GlobalVars.GlobalListEntity.Where(x => x.IsSuplier));
                
                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = _suppliersSmartEntities,
                };
            }
            catch (Exception e)
            {
                return new SmartResponse().GetFailed(Entity, e.Message);
            }
        }

        public SmartResponse Get(double id)
        {
            Supplier supplierSmartEntity;

            try
            {
                // Both the check and the lookup use id.ToString(), e.g. 7 gives "7"; checking
                // first turns a missing key into NotFound instead of a KeyNotFoundException.
                if (!XDPeople.Utils.GlobalVars.GlobalDictionaryEntities.ContainsKey(
                        id.ToString()))
                    return new SmartResponse().NotFound(Entity, id.ToString());

                supplierSmartEntity = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration
                    .CreateMapper().Map<Supplier>(
                        XDPeople.Utils.GlobalVars.GlobalDictionaryEntities[id.ToString()]);

                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = supplierSmartEntity
                };
            }
            catch (Exception ex)
            {
                var message = "Message: " + ex.Message + ". " +
                    "InnerException: " + (ex.InnerException != null 
                        ? ex.InnerException.Message 
                        : string.Empty) + ". " +
                    "StackTrace: " + ex.StackTrace + ".";
                // This logger overload receives the exception object as well as the formatted
                // text.
                SmartApp.Logger.Error(ex, message);
                return new SmartResponse().GetFailed(
                    Entity,
                    id.ToString(),
                    ex.Message);
            }
        }

        public SmartResponse Post(Supplier obj)
        {
            try
            {
                // The duplicate check needs the mapped KeyId, so mapping comes first; no new id is
                // generated here, so the supplier keeps whatever key maps from the model.
                var dbEntity = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration
                    .CreateMapper().Map<Entity>(obj);

                if (XDPeople.Utils.GlobalVars.GlobalDictionaryEntities.ContainsKey(dbEntity.KeyId))
                    return new SmartResponse().PostFailedObjectAlreadyExists(Entity);

                // Post passes true and Patch passes false as the third argument to Save.
                var saveStatus = DataOperationsManager
                    .Save(new EntityProvider(_DbContext), dbEntity, true);

                if (!saveStatus)
                    return new SmartResponse().PostFailed(Entity);

                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = obj
                };
            }
            catch (Exception ex)
            {
                var message = "Message: " + ex.Message + ". " +
                    "InnerException: " + (ex.InnerException != null 
                        ? ex.InnerException.Message 
                        : string.Empty) + ". " +
                    "StackTrace: " + ex.StackTrace + ".";
                SmartApp.Logger.Error(ex, message);
                return new SmartResponse().PostFailed(Entity, ex.Message);
            }
        }

        public SmartResponse Patch(Supplier obj, bool loadExistingObject = false)
        {
            try
            {
                var dbEntity = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration
                    .CreateMapper().Map<Entity>(obj);

                if (!XDPeople.Utils.GlobalVars.GlobalDictionaryEntities.ContainsKey(
                        dbEntity.KeyId))
                    return new SmartResponse().NotFound(Entity, dbEntity.KeyId);

                // With loadExistingObject set, the mapped entity and the cached one are passed to
                // CopyIfDifferent, and then the cached instance replaces dbEntity, so the save
                // receives the object held in GlobalDictionaryEntities. With it unset, the mapped
                // entity is saved as is.
                if (loadExistingObject)
                {
                    var existingObject = XDPeople.Utils.GlobalVars.GlobalDictionaryEntities[
                        dbEntity.KeyId];
                    dbEntity.CopyIfDifferent(existingObject);
                    dbEntity = existingObject;
                }

                var saveStatus = DataOperationsManager
                    .Save(
                        new EntityProvider(_DbContext),
                        dbEntity,
                        false);

                if (!saveStatus)
                    return new SmartResponse().PostFailed(
                        Entity);

                // Returns the incoming model even when the cached object was the one saved.
                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = obj
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().PatchFailed(
                    Entity,
                    obj.SupplierID.ToString(),
                    ex.Message);
            }
        }

        public SmartResponse Delete(double id)
        {
            try
            {
                if (!XDPeople.Utils.GlobalVars.GlobalDictionaryEntities.ContainsKey(
                        id.ToString()))
                    return new SmartResponse().NotFound(Entity, id.ToString());

                // The cached instance is deleted as is, with no mapping.
                var dbEntity =
                    XDPeople.Utils.GlobalVars.GlobalDictionaryEntities[id.ToString()];

                var deleteStatus = DataOperationsManager
                    .Delete(new EntityProvider(_DbContext), dbEntity);

                if (!deleteStatus)
                    return new SmartResponse().PostFailed(Entity);

                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().DeleteFailed(
                    Entity,
                    id.ToString(),
                    ex.Message);
            }
        }

        /// <summary>The suppliers created or changed since SinceDate (read by ChangesController).</summary>
        public static System.Collections.Generic.List<Supplier> Changes(ISmartApp smartApp, DateTime SinceDate)
        {
            // Supplies the IsSuplier entities, DtAlt as the timestamp and SinceDate; MapChanges
            // does the comparison and the mapping.
            return smartApp.SageControllers.RepositoriesMappingProfile.MapChanges<Entity, Supplier>(GlobalVars.GlobalListEntity.Where(x => x.IsSuplier), x => x.DtAlt, SinceDate);
        }
    }
}
