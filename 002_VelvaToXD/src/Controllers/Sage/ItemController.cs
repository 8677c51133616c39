/*
 * Serves item records to the rest of the program as SmartResponse results. Reads come from the
 * in-memory list GlobalVars.GlobalListItemBE, which AutoMapper maps to Core.Models.Item. Writes go
 * through DataOperationsManager and ItemProvider on this instance's cloned database context. Post
 * and Patch save the item first, then the lots carried in LotList through SaveLots, then refill
 * LotList from the stored batches with FillLots. Each CRUD method catches exceptions and returns a
 * failed response instead of throwing.
 */
using AutoMapper;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Extensions;
using VelvaTo.Core.Models;
using VelvaTo.Core.Models.Requests;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using VelvaTo.XD.Repositories.Sage;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using XDPeople.Data;
using XDPeople.Data.Providers;
using XDPeople.Entities;
using XDPeople.Framework;
using XDPeople.Utils;


namespace VelvaTo.XD.Controllers.Sage
{
	public class ItemController
    {
        /// <summary>
        /// Cloned once per controller instance; every provider this class builds, for items or for
        /// batches, works on this same context.
        /// </summary>
        private readonly DbUniversal _DbContext;

        private ISmartApp SmartApp;
        private static string Entity => typeof(Core.Models.Item).Name;

        public ItemController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
            _DbContext = Db.CurrentDatabase.Clone();
        }

        public SmartResponse GetList(List<EntityFilterCondition> filters = null, bool itemSkipStock = false, bool itemSkipPrice = false)
        {
            try
            {
                // A new profile instance is built here so the two skip flags are set on it alone;
                // Get, Post and Patch instead use the profile held by SmartApp.SageControllers.
                var smartAppMapper = new RepositoriesMappingProfileController
                {
                    ItemSkipStock = itemSkipStock,
                    ItemSkipPrice = itemSkipPrice,
                }
                .Configuration.CreateMapper();

                // Items with GroupId 0 are left out, as in Changes; Get, Patch and Delete look up
                // any KeyId without this filter.
                IEnumerable<Core.Models.Item> itemList = smartAppMapper.Map<IEnumerable<Core.Models.Item>>(GlobalVars.GlobalListItemBE.Where(w => w.GroupId != 0));

                return new SmartResponse { Status = HttpStatusCode.OK, Data = itemList.GetList(filters)?.Data };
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
                if (!GlobalVars.GlobalListItemBE.Any(a => a.KeyId == id))
                {
                    return new SmartResponse().NotFound(Entity, id.ToString());
                }

                // FillLots then replaces LotList with the stored batches; when the item has none,
                // LotList keeps whatever the mapper set.
                var item = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<Core.Models.Item>(GlobalVars.GlobalListItemBE.FirstOrDefault(fod => fod.KeyId == id));
                FillLots(item);

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = item
                };
            }
            catch (Exception ex)
            {
                // Only the first inner exception's message is logged, along with the stack trace;
                // the caller gets just ex.Message.
                var msg = $"Message: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : String.Empty)}. StackTrace: {ex.StackTrace}.";
                SmartApp.Logger.Error(msg);
                return new SmartResponse().GetFailed(Entity, id.ToString(), ex.Message);
            }
        }

        public SmartResponse Post(Core.Models.Item obj)
        {
            try
            {
                var item = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<ItemBE>(obj);

                if (GlobalVars.GlobalListItemBE.Any(a => a.KeyId == obj.ItemID))
                {
                    return new SmartResponse().PostFailedObjectAlreadyExists(Entity, "");
                }

                // The last argument is true here and false in Patch; SaveLots passes existingBatch
                // == null in the same position for lots.
                var success = DataOperationsManager.Save(new ItemProvider(_DbContext), item, true);
                if (!success)
                {
                    return new SmartResponse().PostFailed(Entity, "");
                }

                // A non-null result is an error response returned as it is, yet the item saved
                // above stays saved.
                var lotResponse = SaveLots(obj);
                if (lotResponse != null)
                {
                    return lotResponse;
                }

                // The response echoes the caller's object, but with LotList rebuilt from the
                // database, so it also lists stored lots the caller did not send.
                FillLots(obj);
                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = obj
                };
            }
            catch (Exception ex)
            {
                var msg = $"Message: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : String.Empty)}. StackTrace: {ex.StackTrace}.";
                SmartApp.Logger.Error(msg);
                return new SmartResponse().PostFailed(Entity, ex.Message);
            }
        }

        public SmartResponse Patch(Core.Models.Item obj)
        {
            try
            {
                if (!GlobalVars.GlobalListItemBE.Any(a => a.KeyId == obj.ItemID))
                {
                    return new SmartResponse().NotFound(Entity, obj.ItemID);
                }

                // The item row is written only when Description is non-blank, so a body with just
                // ItemID and LotList updates the lots alone.
                if (!String.IsNullOrWhiteSpace(obj.Description))
                {
                    var item = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<ItemBE>(obj);
                    var success = DataOperationsManager.Save(new ItemProvider(_DbContext), item, false);

                    if (!success)
                    {
                        return new SmartResponse().PostFailed(Entity, "");
                    }
                }

                var lotResponse = SaveLots(obj);
                if (lotResponse != null)
                {
                    return lotResponse;
                }

                FillLots(obj);
                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = obj
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().PatchFailed(Entity, obj.ItemID, ex.Message);
            }
        }

        public SmartResponse Delete(string id)
        {
            try
            {
                if (!GlobalVars.GlobalListItemBE.Any(a => a.KeyId == id))
                {
                    return new SmartResponse().NotFound(Entity, id.ToString());
                }

                // Only the item is deleted; its batches are not touched here.
                var entity = GlobalVars.GlobalListItemBE.FirstOrDefault(fod => fod.KeyId == id);
                var result = DataOperationsManager.Delete(new ItemProvider(_DbContext), entity);

                if (!result)
                {
                    return new SmartResponse().PostFailed(Entity, "");
                }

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

        /// <summary>
        /// Returns null when there is nothing to save or every lot was saved, and otherwise the
        /// response to send back. It stops at the first bad lot: with three lots where the second
        /// lacks LotID, the first is saved, BadRequest is returned, and the third is never read.
        /// </summary>
        private SmartResponse SaveLots(Core.Models.Item item)
        {
            if (item?.LotList == null || item.LotList.Count == 0)
            {
                return null;
            }

            var itemBe = new ItemProvider(_DbContext).Get(item.ItemID);
            // A missing item, or a BatchTypeId of zero or less, means the item does not take lots,
            // so the whole list is refused before any batch is written.
            int batchTypeId = itemBe?.BatchTypeId ?? 0;
            if (batchTypeId <= 0)
            {
                return new SmartResponse
                {
                    Status = HttpStatusCode.BadRequest,
                    Data = "Item " + item.ItemID + " is not configured for lots."
                };
            }

            var provider = new ItemBatchProvider(_DbContext, false);
            foreach (var lot in item.LotList)
            {
                if (lot == null)
                {
                    continue;
                }

                // Lots are untyped. A JObject from a JSON body is used directly and any other
                // object is converted, so its property names must match LotID, ExpirationDate and
                // ProductionDate exactly, because JObject lookups are case-sensitive.
                var jsonLot = lot as JObject ?? JObject.FromObject(lot);
                var lotId = jsonLot.Value<string>("LotID");
                if (String.IsNullOrWhiteSpace(lotId))
                {
                    return new SmartResponse
                    {
                        Status = HttpStatusCode.BadRequest,
                        Data = "LotID is required."
                    };
                }

                // An existing batch for this lot and item is updated in place; otherwise a new one
                // gets a fresh Guid and the item's BatchTypeId.
                var existingBatch = provider.Get(lotId, item.ItemID);
                var batch = existingBatch ?? new ItemBatch
                {
                    Guid = Guid.NewGuid(),
                    KeyId = lotId,
                    ItemKeyId = item.ItemID,
                    AttributeCode = String.Empty,
                    BatchTypeId = batchTypeId,
                    SystemEntryDate = DateTime.Now,
                    IsNew = true
                };

                // Dates overwrite only when present and readable, so omitting one keeps the stored
                // value, or leaves it null on a new batch.
                var expirationDate = ReadLotDate(jsonLot, "ExpirationDate");
                var productionDate = ReadLotDate(jsonLot, "ProductionDate");
                if (expirationDate.HasValue)
                {
                    batch.ExpirationDate = expirationDate;
                }
                if (productionDate.HasValue)
                {
                    batch.ProductionDate = productionDate;
                }

                var success = provider.Save(batch, existingBatch == null);
                if (!success)
                {
                    return new SmartResponse().PostFailed(Entity, "Lot " + lotId + " was not saved.");
                }
            }

            return null;
        }

        private void FillLots(Core.Models.Item item)
        {
            // An empty second argument is passed; a null or empty result returns early and leaves
            // LotList unchanged.
            var batches = new ItemBatchProvider(_DbContext, false).GetAll(item.ItemID, String.Empty);
            if (batches == null || batches.Count == 0)
            {
                return;
            }

            // Batches with a blank KeyId are dropped and only the expiration date is copied; a
            // missing expiration becomes DateTime.MinValue through GetValueOrDefault.
            item.LotList = batches
                .Where(batch => !String.IsNullOrWhiteSpace(batch?.KeyId))
                .Select(batch => (object)new ItemLot
                {
                    ItemID = batch.ItemKeyId,
                    LotID = batch.KeyId,
                    ExpirationDate = batch.ExpirationDate.GetValueOrDefault()
                })
                .ToList();
        }

        private static DateTime? ReadLotDate(JObject lot, string name)
        {
            // Yields null for a missing property, a JSON null, text that DateTime.TryParse rejects
            // under the current culture (for example "abc"), or DateTime.MinValue itself.
            var token = lot?[name];
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }

            DateTime value;
            if (!DateTime.TryParse(token.ToString(), out value) || value == DateTime.MinValue)
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// The items created or changed since SinceDate (read by ChangesController), of the list
        /// GetList serves.
        /// </summary>
        public static List<Core.Models.Item> Changes(ISmartApp smartApp, DateTime SinceDate)
        {
            // DtAlt is handed to MapChanges as the timestamp compared with SinceDate. The method
            // is static, so it takes the app as a parameter to reach the mapping profile.
            return smartApp.SageControllers.RepositoriesMappingProfile.MapChanges<XDPeople.Entities.ItemBE, Core.Models.Item>(GlobalVars.GlobalListItemBE.Where(w => w.GroupId != 0), x => x.DtAlt, SinceDate);
        }
    }
}
