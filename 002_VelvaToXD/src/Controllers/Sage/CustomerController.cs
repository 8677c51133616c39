/*
 * Handles customer requests over the shared XDPeople entity store, where customers are the
 * entities flagged IsCustomer. Lists and change queries read GlobalVars.GlobalListEntity. Single
 * lookups, existence checks and deletes use GlobalVars.GlobalDictionaryEntities, keyed by the
 * numeric id turned into a string. Writes go through DataOperationsManager with an EntityProvider
 * on the controller's cloned database context. Models are converted between Customer and the
 * XDPeople Entity by the RepositoriesMappingProfile, and every failure is returned as a
 * SmartResponse instead of thrown.
 */
using AutoMapper;
using Newtonsoft.Json.Serialization;
using VelvaTo.Core.Extensions;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Controllers.Sage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using XDPeople.Data;
using XDPeople.Entities;
using XDPeople.Framework;
using Customer = VelvaTo.Core.Models.Customer;
using MapperConfiguration = AutoMapper.MapperConfiguration;
using VelvaTo.XD.Interfaces;
using EntityProvider = XDPeople.Data.EntityProvider;
using Entity = XDPeople.Entities.Entity;
using GlobalVars = XDPeople.Utils.GlobalVars;

namespace VelvaTo.XD.Controllers.Sage
{
    public class CustomerController
    {
        private ISmartApp SmartApp;
        /// <summary>
        /// Inside this class the name Entity means this string when used in expressions. In type
        /// positions such as Map&lt;Entity&gt; it still resolves to the XDPeople.Entities.Entity
        /// alias, because type lookup does not consider properties.
        /// </summary>
        static string Entity { get { return typeof(Customer).Name; } }

        /// <summary>
        /// Set from Db.CurrentDatabase.Clone() in the constructor; every EntityProvider this
        /// instance creates is built on it.
        /// </summary>
        private readonly DbUniversal _DbContext;
        
        public CustomerController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
            this._DbContext = Db.CurrentDatabase.Clone();
        }

        public SmartResponse GetList(List<EntityFilterCondition> filters = null)
        {
            try
            {
                // Only entities with IsCustomer set are mapped, through MapListSafe. The optional
                // filters are applied afterwards to the mapped customers by the GetList extension,
                // and if that returns null, Data is null rather than an exception being thrown.
                IEnumerable<Customer> _customersSmartEntities = SmartApp.SageControllers.RepositoriesMappingProfile.MapListSafe<Entity, Customer>(XDPeople.Utils.GlobalVars.GlobalListEntity.Where(x => x.IsCustomer));

                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = _customersSmartEntities.GetList(filters)?.Data,
                };
            }
            catch (AutoMapper.AutoMapperMappingException exr)
            {
                // The message is kept before the loop because the loop overwrites exr and leaves
                // it null.
                var failMessage = exr.Message;
                while (exr != null)
                {
                    Console.WriteLine("=== ERROR ===");
                    Console.WriteLine(exr.Message);
                    Console.WriteLine(exr.StackTrace);
                    // Walks down the chain only while each inner exception is itself an
                    // AutoMapperMappingException; the 'as' cast yields null at the first other
                    // kind and ends the loop, so deeper causes are not printed.
                    exr = exr.InnerException as AutoMapper.AutoMapperMappingException;
                }
                return new SmartResponse().GetFailed(Entity, failMessage);
            }
            catch (Exception e)
            {
                return new SmartResponse().GetFailed(Entity, e.Message);
            }
        }

        public SmartResponse Get(double id)
        {
            Customer customerSmartEntity;

            try
            {
                // Dictionary keys are the id's default string form, so 12 becomes "12"; a
                // fractional id such as 12.5 is formatted with the current culture's decimal
                // separator.
                if (!XDPeople.Utils.GlobalVars.GlobalDictionaryEntities.ContainsKey(id.ToString()))
                    return new SmartResponse().NotFound(Entity, id.ToString());

                customerSmartEntity = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<Customer>(XDPeople.Utils.GlobalVars.GlobalDictionaryEntities[id.ToString()]);

                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = customerSmartEntity
                };
            }
            catch (Exception ex)
            {
                var message = "Message: " + ex.Message + ". " +
                    "InnerException: " + (ex.InnerException != null 
                        ? ex.InnerException.Message 
                        : string.Empty) + ". " +
                    "StackTrace: " + ex.StackTrace + ".";
                SmartApp.Logger.Error(message);
                return new SmartResponse().GetFailed(Entity, id.ToString(), ex.Message);
            }
        }
        
        public SmartResponse Post(Customer obj)
        {
            try
            {
                var entityProvider = new EntityProvider(_DbContext);

                // A zero CustomerID skips the duplicate check; any other value is rejected if the
                // dictionary already holds it.
                if (obj.CustomerID != 0)
                {
                    if (XDPeople.Utils.GlobalVars.GlobalDictionaryEntities.ContainsKey(obj.CustomerID.ToString()))
                        return new SmartResponse().PostFailedObjectAlreadyExists(Entity);
                }

                // Whatever id came in is replaced by the provider's next free customer id before
                // mapping, so the saved record and the echoed obj both carry that new id. A
                // non-numeric value from the provider makes double.Parse throw, which ends in
                // PostFailed.
                obj.CustomerID = double.Parse(entityProvider.GetNextFreeCustomerId());

                var customer = SmartApp
                    .SageControllers
                    .RepositoriesMappingProfile
                    .Configuration
                    .CreateMapper()
                    .Map<Entity>(obj);

                var saveStatus = DataOperationsManager
                    .Save(entityProvider, customer, true);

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
                // Same log format as Get: the message, the first inner message or empty, then the
                // stack trace.
                var message = "Message: " + ex.Message + ". " +
                    "InnerException: " + (ex.InnerException != null 
                        ? ex.InnerException.Message 
                        : string.Empty) + ". " +
                    "StackTrace: " + ex.StackTrace + ".";
                SmartApp.Logger.Error(message);
                return new SmartResponse().PostFailed(Entity, ex.Message);
            }
        }

        public SmartResponse Patch(Customer obj)
        {
            try
            {
                // The existence check uses the mapped entity's KeyId, so it depends on how the
                // profile turns CustomerID into KeyId.
                var dbEntity = SmartApp
                    .SageControllers
                    .RepositoriesMappingProfile
                    .Configuration
                    .CreateMapper()
                    .Map<Entity>(obj);

                if (
                    !XDPeople.Utils.GlobalVars.GlobalDictionaryEntities.ContainsKey(dbEntity.KeyId))
                    return new SmartResponse().NotFound(
                        Entity,
                        dbEntity.KeyId);

                // Post passes this flag as true; here the mapped entity, not the cached one, is
                // what gets saved.
                var saveStatus = DataOperationsManager
                    .Save(
                        new EntityProvider(_DbContext),
                        dbEntity,
                        false);

                if (!saveStatus)
                    return new SmartResponse().PostFailed(
                        Entity);

                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                    Data = obj
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().PatchFailed(Entity, obj.CustomerID.ToString(), ex.Message);
            }
        }

        public SmartResponse Delete(double id)
        {
            try
            {
                var existingCheck = XDPeople.Utils.GlobalVars.GlobalDictionaryEntities.ContainsKey(id.ToString());
                if (!existingCheck)
                    return new SmartResponse().NotFound(Entity, id.ToString());

                // The cached entity object is deleted directly, without mapping.
                var dbEntity = XDPeople.Utils.GlobalVars.GlobalDictionaryEntities[id.ToString()];

                var deleteStatus = DataOperationsManager.Delete(new EntityProvider(_DbContext), dbEntity);

                if (!deleteStatus)
                    return new SmartResponse().PostFailed(Entity);

                return new SmartResponse()
                {
                    Status = HttpStatusCode.OK,
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().DeleteFailed(Entity, id.ToString(), ex.Message);
            }
        }

        /// <summary>The customers created or changed since SinceDate (read by ChangesController).</summary>
        public static List<Customer> Changes(ISmartApp smartApp, DateTime SinceDate)
        {
            // Only IsCustomer entities are passed on; MapChanges does the DtAlt comparison against
            // SinceDate and the mapping.
            return smartApp.SageControllers.RepositoriesMappingProfile.MapChanges<Entity, Customer>(GlobalVars.GlobalListEntity.Where(x => x.IsCustomer), x => x.DtAlt, SinceDate);
        }
    }
}
