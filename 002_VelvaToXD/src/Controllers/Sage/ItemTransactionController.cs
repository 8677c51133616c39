/*
 * Builds, reads, voids, prints and reports XD sales, purchase and stock documents from item
 * transaction requests, and reshapes incoming payloads into new item transaction JSON. A post maps
 * the request onto the matching XD document class, fills defaults, taxes, extra fields, lots and
 * origin references in that order, then lets the XD document manager calculate, validate and save
 * it, optionally sending it to the AT web service afterwards. Reads, voids, prints and AT sends
 * load a saved document by type key, numeric series and number. Every provider and manager works
 * on one cloned database context owned by the instance, and lookups use the shared GlobalVars
 * lists.
 */
using AutoMapper;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using VelvaTo.Core;
using VelvaTo.Core.Enums;
using VelvaTo.Core.Helpers;
using VelvaTo.Core.Localization;
using VelvaTo.Core.Models;
using VelvaTo.Core.Repositories;
using VelvaTo.Core.Utilities;
using VelvaTo.Sage50c.Helpers;
using VelvaTo.XD.Helpers;
using VelvaTo.XD.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using XDPeople.Business;
using XDPeople.Data;
using XDPeople.Data.Document;
using XDPeople.Data.Providers;
using XDPeople.Entities;
using XDPeople.GC.Core.Utils;
using XDPeople.GC.Printing;
using XDPeople.Utils;
using XDPeople.Utils.Printing;
using static VelvaTo.Core.Enums.Enums;
using Address = XDPeople.Entities.Address;
using Customer = VelvaTo.Core.Models.Customer;
using Item = VelvaTo.Core.Models.Item;
using TaxValue = XDPeople.Entities.TaxValue;

namespace VelvaTo.XD.Controllers.Sage
{
    /// <summary>
    /// This controller handles all requests about item transactions, including sales and purchase transactions or any other documents used in XD software.
    /// </summary>
    public class ItemTransactionController
    {
        /// <summary>
        /// Fallback payment mechanism for LoadDefaultValues. When the request's payment type id is
        /// missing or not in GlobalListPaymentType, the first payment type whose PaymentMechanism
        /// matches this value case-insensitively is used.
        /// </summary>
        private const string _DefaultPaymentMechanism = "ou";
        /// <summary>
        /// Supplies the logger used throughout, the AutoMapper configuration used by the posts and
        /// by Get&lt;T&gt;, and the application object handed to the helpers that PostPrepare
        /// creates.
        /// </summary>
        private readonly ISmartApp SmartApp;
        private readonly DbUniversal _DbContext;

        /// <summary>
        /// XD item type that identifies an eco tax item.
        /// </summary>
        private const int _EcoTaxItemType = 15;

        // Item entity.
        private static string Entity => typeof(ItemTransaction).Name;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ItemTransactionController(ISmartApp smartApp)
        {
            // Both fields are set once here and never reassigned, so one controller instance keeps
            // the same application object and database context for its whole life.
            this.SmartApp = smartApp;
            // A clone of the current database rather than the shared instance. Every provider and
            // SalesDocumentManager created by this class receives this clone, so all reads and
            // writes made by one controller instance go through the same context.
            _DbContext = Db.CurrentDatabase.Clone();
        }

        /// <summary>
        /// Applies the lot chosen for each detail to the matching XD detail. Each detail occupies the XD detail at the same position, in the same order they were sent.
        /// </summary>
        /// <param name="document">XD document whose details receive the lots.</param>
        /// <param name="requestDetails">Details sent in the request, in the same order as the XD details.</param>
        private SmartResponse? ApplyLots(ItemTransactionDocument document, IList<ItemTransactionDetail> requestDetails)
        {
            // A null result means success: PostItemTransaction and PostStockTransaction return a
            // non-null result straight to the caller and carry on otherwise, so no lots or no
            // details is treated as nothing to do.
            if (requestDetails == null || requestDetails.Count == 0)
                return null;

            // If the XD details are not a sequence of SalesDocumentDetail, the cast gives null and
            // the list is empty, so any request detail that carries a lot then fails the position
            // check below with BadRequest.
            var xdDetails = (document.Details as IEnumerable<SalesDocumentDetail>)?.ToList() ?? new List<SalesDocumentDetail>();
            // Created lazily on the first detail that carries a lot, so requests without lots
            // never build a batch provider.
            ItemBatchProvider? provider = null;

            // Pairing is purely by index. With request details [A with lot L1, B with no lot, C
            // with lot L3] and three XD details, L1 goes to XD detail 0, B is skipped, and L3 goes
            // to XD detail 2. This method runs before AddEcoTaxLines, so the positions are not yet
            // shifted by added eco tax lines.
            for (int i = 0; i < requestDetails.Count; i++)
            {
                string? lotId = requestDetails[i].Lot?.LotID;
                if (string.IsNullOrWhiteSpace(lotId))
                    continue;

                string itemId = requestDetails[i].ItemID;

                // A lot at a request position with no XD detail at that index cannot be placed.
                // The whole post is rejected with BadRequest before anything is saved.
                if (i >= xdDetails.Count)
                    return new SmartResponse { Status = System.Net.HttpStatusCode.BadRequest, Data = $"Lot {lotId} could not be applied to item {itemId}." };

                var xdDetail = xdDetails[i];
                // Prefers the item key already set on the XD detail and falls back to the ItemID
                // sent in the request.
                string itemKeyId = !string.IsNullOrWhiteSpace(xdDetail.ItemKeyId) ? xdDetail.ItemKeyId : itemId;

                provider ??= new ItemBatchProvider(_DbContext, false);
                // A lot is looked up by its lot id together with the item key, so the same lot id
                // used for two different items gives two separate batches.
                var batch = provider.Get(lotId, itemKeyId);

                // Unknown lot, or a batch without a key: a new batch is created on the fly, but
                // only for items whose XD item record has a lot type.
                if (batch == null || string.IsNullOrWhiteSpace(batch.KeyId))
                {
                    // A missing item or a BatchTypeId of 0 or less means the item does not use
                    // lots, and the request is rejected instead of creating a batch.
                    int batchTypeId = new ItemProvider(_DbContext).Get(itemKeyId)?.BatchTypeId ?? 0;
                    if (batchTypeId <= 0)
                        return new SmartResponse { Status = System.Net.HttpStatusCode.BadRequest, Data = $"Item {itemKeyId} is not configured for lots." };

                    // Lot cannot be null here, because lotId was read from it and was checked to
                    // be non-blank above.
                    var expirationDate = requestDetails[i].Lot!.ExpirationDate;

                    batch = new ItemBatch
                    {
                        Guid = Guid.NewGuid(),
                        KeyId = lotId,
                        ItemKeyId = itemKeyId,
                        AttributeCode = string.Empty,
                        BatchTypeId = batchTypeId,
                        SystemEntryDate = DateTime.Now,
                        IsNew = true
                    };

                    // The expiry date is copied only when the request sets one later than
                    // DateTime.MinValue. Otherwise the new batch is left without an expiry date.
                    if (expirationDate.HasValue && expirationDate.Value > DateTime.MinValue)
                        batch.ExpirationDate = expirationDate;

                    // A failed save stops the whole post with a PostFailed response, so no
                    // document is saved with an unsaved lot.
                    if (!provider.Save(batch, true))
                        return new SmartResponse().PostFailed(Entity, $"Lot {lotId} was not saved.");
                }

                // The batch takes its quantity and warehouse from the XD detail, not from the
                // request. OriginWarehouse was filled by LoadDefaultValues, which is why lots are
                // applied after the defaults are loaded.
                batch.Quantity = xdDetail.Quantity;
                batch.WarehouseId = xdDetail.OriginWarehouse;

                // Any batches already on the detail are dropped, so after this step each detail
                // that received a lot holds exactly that one batch.
                if (xdDetail.Batches == null)
                    xdDetail.Batches = new List<ItemBatch>();
                else
                    xdDetail.Batches.Clear();

                xdDetail.Batches.Add(batch);
            }

            return null;
        }

        /// <summary>
        /// Loads the default values when necessary.
        /// Ensures the existence of some essential objects (mainly document header and detail).
        /// </summary>
        private static void LoadDefaultValues(ItemTransactionDocument document, int defaultWarehouseId = 0)
        {
            // A document mapped without a creation date gets the current time. PostItemTransaction
            // later uses this date to derive DueDate and UnloadPlaceDate.
            if (document.CreateDate == DateTime.MinValue)
                document.CreateDate = DateTime.Now;

            // The payment type is replaced by the instance from the global list with the same Id,
            // so the document holds the configured record rather than the mapped copy. An unknown
            // Id becomes null and then falls back to the default mechanism.
            document.PaymentType = document.PaymentType != null ? GlobalVars.GlobalListPaymentType.Find(f => f.Id == document.PaymentType.Id) : null;
            if (document.PaymentType == null)
                document.PaymentType = GlobalVars.GlobalListPaymentType.Find(f => f.PaymentMechanism.ToLower() == _DefaultPaymentMechanism.ToLower());

            // Same lookup by Id for the payment mode. An unknown or absent mode takes the first
            // configured payment mode, whose IncrementDays later feeds the due date.
            document.PaymentMode = document.PaymentMode != null ? GlobalVars.GlobalListPaymentMode.Find(f => f.Id == document.PaymentMode.Id) : null;
            if (document.PaymentMode == null)
                document.PaymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault();

            // The currency is matched by KeyId, ignoring case. A missing currency or an unknown
            // key falls back to the first configured currency.
            document.Currency = GlobalVars.GlobalCurrencyList.FirstOrDefault(c => string.Equals(c.KeyId, document.Currency?.KeyId, StringComparison.InvariantCultureIgnoreCase))
                                ?? GlobalVars.GlobalCurrencyList.FirstOrDefault();

            // Only runs when there is no salesman or it has no name. The id comes from SalesMan.Id
            // when positive, otherwise from SalesManId. An inactive or unknown id falls back to
            // the first active employee. PostItemTransaction rejects unknown or inactive ids
            // before calling this, so that fallback does not hide a bad request there.
            if (document.SalesMan == null || string.IsNullOrEmpty(document.SalesMan.Name))
            {
                //define o defeito como se for Doc. de Venda
                int salesManId = document.SalesMan?.Id > 0 ? document.SalesMan.Id : document.SalesManId;
                document.SalesMan = GlobalVars.GlobalListEmployee.FirstOrDefault(fod => fod.Id == salesManId && !fod.Inactive) ?? GlobalVars.GlobalListEmployee.FirstOrDefault(fod => !fod.Inactive);
            }

            // Keeps SalesManId consistent with the object chosen above, because either of the two
            // may be read later.
            if (document.SalesMan != null)
                document.SalesManId = document.SalesMan.Id;

            // A missing region or region id 0 is resolved from the entity's RegionId when
            // positive, otherwise from the configured RegionId. If the entity's region is not in
            // the list, the configured region is used instead.
            if (document.TaxRegion == null || (document.TaxRegion != null && document.TaxRegion.Id == 0))
            {
                var regionId = document.Entity?.RegionId > 0 ? document.Entity.RegionId : GlobalVars.GlobalXConfigBE.RegionId;
                document.TaxRegion = GlobalVars.GlobalListRegions.FirstOrDefault(x => x.Id == regionId) ?? GlobalVars.GlobalListRegions.FirstOrDefault(x => x.Id == GlobalVars.GlobalXConfigBE.RegionId);
            }

            // When the document address has no city, the address is rebuilt from the cached entity
            // record with that EntityId. If the id is empty or not cached, the address stays as it
            // is and is only replaced by an empty Address further down when null.
            if (document.Address?.City == null)
            {
                //hasn't an valid address, so let's revert to entity address
                if (!string.IsNullOrEmpty(document.EntityId) && GlobalVars.GlobalDictionaryEntities.ContainsKey(document.EntityId))
                {
                    var entity = GlobalVars.GlobalDictionaryEntities[document.EntityId];

                    if (entity != null)
                    {
                        // document.Entity is read here without a null check. Its name is filled
                        // from EntityName so that the Account name copy further down has something
                        // to copy.
                        if (string.IsNullOrEmpty(document.Entity.Name))
                            document.Entity.Name = document.EntityName;

                        // Coordinates is null and StateOrProvince is empty, because the cached
                        // entity record supplies only the city, country, postal code and two
                        // address lines.
                        document.Address = new Address
                        {
                            Id = entity.Guid,
                            City = entity.City,
                            Country = entity.Country,
                            PostalCode = entity.PostalCode,
                            Coordinates = null,
                            Line1 = entity.Address,
                            Line2 = entity.AddressLine2,
                            StateOrProvince = string.Empty
                        };
                    }
                }
            }

            //must always be filled, since they are not imported from Header
            if (string.IsNullOrEmpty(document.Account.Name) && !string.IsNullOrEmpty(document.Entity.Name))
                document.Account.Name = document.Entity.Name;

            // From here on Address is never null, which lets the load and unload places below fall
            // back to it.
            if (document.Address == null)
                document.Address = new Address();

            // Load and unload places that are null or have no line, postal code or city take the
            // document address itself, so all three properties then refer to the same Address
            // object.
            if (IsEmptyAddress(document.LoadPlace))
                document.LoadPlace = document.Address;

            if (IsEmptyAddress(document.UnloadPlace))
                document.UnloadPlace = document.Address;

            // The requested default warehouse is matched by Id. When nothing matches, including
            // the default 0 used by PostStockTransaction, the first configured warehouse is used.
            var defaultWarehouse = GlobalVars.GlobalListWarehouses.FirstOrDefault(fod => fod.Id == defaultWarehouseId) ?? GlobalVars.GlobalListWarehouses.FirstOrDefault();

            document.Details.ToList().ForEach(fe =>
            {
                // Every detail gets a Guid here. AddOriginReference and AddEcoTaxLines pair lines
                // by Guid, so both must run after this method.
                if (fe.Guid == Guid.Empty)
                    fe.Guid = Guid.NewGuid();

                // Only details without a warehouse take the default one. An explicit warehouse on
                // a detail is kept.
                if (fe.OriginWarehouse == 0 && defaultWarehouse != null)
                    fe.OriginWarehouse = defaultWarehouse.Id;

                // Chooses which price is the unit price. With tax-included prices,
                // TaxIncludedPrice 12.30 and NetPrice 10 give true and UnitPrice 12.30, while
                // TaxIncludedPrice 0 and NetPrice 10 give false and UnitPrice 10. Without
                // tax-included prices, NetPrice 0 and TaxIncludedPrice 12.30 give true and
                // UnitPrice 12.30, and NetPrice 10 gives false and UnitPrice 10.
                fe.IsTaxIncluded = document.HasTaxIncludedPrices ? fe.Price.TaxIncludedPrice > 0.0M || fe.Price.NetPrice == 0.0M : fe.Price.NetPrice == 0.0M && fe.Price.TaxIncludedPrice > 0.0M;
                fe.UnitPrice = fe.IsTaxIncluded ? fe.Price.TaxIncludedPrice : fe.Price.NetPrice;
            });
        }

        /// <summary>
        /// Resolves each line's tax from the XD tax configuration (primary tax code record, matching region and secondary tax) and fills the XD tax structures. Lines without a tax take the item's tax or the default tax.
        /// </summary>
        private void SetItemTaxes(ItemTransactionDocument document)
        {
            // Both providers are created once per document and reused for every detail, on the
            // controller's cloned context.
            var itemProvider = new ItemProvider(_DbContext);
            var taxProvider = new TaxCodeProvider(_DbContext);
            // Uses the region LoadDefaultValues resolved, and the configured region when that id
            // is 0 or the region is missing, so this method must run after the defaults are
            // loaded.
            int regionId = document.TaxRegion?.Id > 0 ? document.TaxRegion.Id : GlobalVars.GlobalXConfigBE.RegionId;

            foreach (var detail in document.Details)
            {
                // A detail that already carries a tax id keeps it. Only a missing tax or id 0 is
                // filled from the item.
                int taxId = detail.TaxValue?.Id ?? 0;

                if (taxId == 0)
                {
                    var item = string.IsNullOrEmpty(detail.ItemKeyId) ? null : itemProvider.Get(detail.ItemKeyId);
                    // Fallback order is the item's Tax1 when positive, then the first configured
                    // tax, then 0. A detail without an ItemKeyId skips the item lookup and goes
                    // straight to the first configured tax.
                    taxId = item?.Tax1 > 0 ? item.Tax1 : (GlobalVars.GlobalListTaxes.FirstOrDefault()?.Id ?? 0);
                }

                // The tax record is resolved for the tax id in the document's region. When no
                // primary record exists, the detail is left exactly as it was, including a null
                // TaxValue.
                var primaryTax = taxProvider.GetPrimaryTax(taxId, regionId);
                if (primaryTax == null)
                    continue;

                // The secondary tax is optional. Without one, SecondaryId and SecondaryTax are set
                // to 0.
                var secondaryTax = taxProvider.GetSecondaryTax(taxId, regionId);
                // A new TaxValue replaces the one on the detail, so the values come from the XD
                // tax configuration and not from the request.
                detail.TaxValue = new TaxValue
                {
                    Id = primaryTax.Id,
                    Tax = primaryTax.Tax,
                    TaxCode = primaryTax.TaxCode,
                    TaxType = primaryTax.TaxType,
                    Description = primaryTax.Description,
                    DocumentDescription = primaryTax.DocumentDescription,
                    ExemptionKeyId = primaryTax.ExemptionKeyId,
                    SecondaryId = secondaryTax?.Id ?? 0,
                    SecondaryTax = secondaryTax?.Tax ?? 0M
                };
            }
        }

        /// <summary>
        /// Copies the generic extra fields of the request to XD's extendable object.
        /// </summary>
        private static void SetExtraFields(ItemTransactionDocument document, List<ExtraFieldList>? extraFieldList)
        {
            // A null list leaves the document untouched. An empty list does the same, because the
            // loop body never runs.
            if (extraFieldList == null)
                return;

            // Skips null entries, blank ids and ids ending in ".Id" in any case, so an id such as
            // "Customer.ID" is not written to the document.
            foreach (var extraField in extraFieldList.Where(w => w != null && !string.IsNullOrWhiteSpace(w.ExtraFieldID) && !w.ExtraFieldID.EndsWith(".Id", StringComparison.InvariantCultureIgnoreCase)))
            {
                // The trimmed id is the key of the document's indexer, so " Note " and "Note"
                // write the same field, and a later duplicate id overwrites an earlier one.
                document[extraField.ExtraFieldID.Trim()] = GetExtraFieldAnswer(extraField);
            }
        }

        /// <summary>
        /// Returns the first answer that is set, in this order: text, memo, date, number, then the
        /// boolean. With empty text and memo, a DateTime.MinValue date and a number of 0, the
        /// boolean is returned, false when it was never set.
        /// </summary>
        private static object GetExtraFieldAnswer(ExtraFieldList extraField)
        {
            if (!string.IsNullOrEmpty(extraField.TextAnswer))
                return extraField.TextAnswer;

            if (!string.IsNullOrEmpty(extraField.MemoAnswer))
                return extraField.MemoAnswer;

            if (extraField.DateAnswer != DateTime.MinValue)
                return extraField.DateAnswer;

            // A number answer of exactly 0 counts as unset and falls through to the boolean
            // answer.
            if (extraField.NumberAnswer != 0)
                return extraField.NumberAnswer;

            return extraField.BooleanAnswer;
        }

        /// <summary>
        /// Adds the eco tax lines linked to each new detail, as the XD user interface does.
        /// Requires the SalesDocumentDetailManager.HandleEcotaxes method of the XD version.
        /// </summary>
        private void AddEcoTaxLines(SalesDocumentManager manager, ItemTransactionDocument document)
        {
            // Looks up the non-public instance method HandleEcotaxes(SalesDocumentDetail, bool) on
            // SalesDocumentDetailManager by reflection, matching that exact parameter list.
            var method = typeof(SalesDocumentDetailManager).GetMethod("HandleEcotaxes", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(SalesDocumentDetail), typeof(bool) }, null);
            if (method == null)
            {
                // When the method is absent, the document is still saved, only without eco tax
                // lines, and a warning is logged.
                this.SmartApp.Logger.Warn($"{nameof(ItemTransactionController)}->{nameof(AddEcoTaxLines)}: SalesDocumentDetailManager.HandleEcotaxes not found in this XD version, the eco tax lines are not added.");
                return;
            }

            var itemProvider = new ItemProvider(_DbContext);
            // A snapshot of the details taken before any eco tax line is added. The loops below
            // enumerate this list, so lines that HandleEcotaxes appends to document.Details are
            // neither visited nor break the enumeration.
            var details = document.Details.ToList();

            //as the details are created without the item in the property (they use the ItemKeyId, as ind XD's screens), obtain it to be able to evaluate if it's an ecoTax item
            foreach (var detail in details.Where(w => (w.Item == null || w.Item.Id == 0) && !string.IsNullOrEmpty(w.ItemKeyId)))
            {
                // Keeps the existing Item when the provider finds nothing for the key, so a detail
                // with an unknown key is skipped by the loop below.
                detail.Item = itemProvider.Get(detail.ItemKeyId) ?? detail.Item;
            }

            // One line whose item has the eco tax item type is enough to skip the whole step, so a
            // request that already sends its own eco tax lines gets no duplicates.
            if (details.Any(a => a.Item?.ItemType == _EcoTaxItemType)) //the document already has eco tax lines by itself, don't add more
                return;

            // Only details with a resolved item, one whose Id is not 0, go through the eco tax
            // logic.
            foreach (var detail in details.Where(w => w.Item != null && w.Item.Id != 0).ToList())
            {
                try
                {
                    // Passes true as the second argument and calls the method on the manager's
                    // DetailManager, the object that owns the current document's details.
                    method.Invoke(manager.DetailManager, new object[] { detail, true });
                }
                catch (System.Reflection.TargetInvocationException ex) when (ex.InnerException != null)
                {
                    // Reflection wraps the method's exceptions in TargetInvocationException.
                    // Rethrowing the inner exception with its stack lets PostItemTransaction's
                    // catch blocks, including the one for DocumentValidationException, see the
                    // original exception type.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }

                //the child lines added by the eco tax logic get the warehouse of their parent line
                foreach (var child in document.Details.Where(w => w.ParentGuid == detail.Guid))
                {
                    // Child lines are found by ParentGuid, which is why the parent details needed
                    // their Guids from LoadDefaultValues first.
                    child.OriginWarehouse = detail.OriginWarehouse;
                }
            }
        }

        /// <summary>
        /// Checks if the address is an empty address or null.
        /// </summary>
        /// <param name="address">Address to check.</param>
        private static bool IsEmptyAddress(Address address)
        {
            // Returns true for null or for an address whose Line1, Line2, PostalCode and City are
            // all null or empty. An address with only StateOrProvince or Country filled still
            // counts as empty.
            return address == null || (string.IsNullOrEmpty(address.Line1) && string.IsNullOrEmpty(address.Line2) && string.IsNullOrEmpty(address.PostalCode) && string.IsNullOrEmpty(address.City));
        }

        /// <summary>
        /// Adds to the new document the origin of the transformation and links each new detail to the XD origin line, so that case the origin document is advanced.
        /// Format: OriginDocument TransSerial/TransDocNumber (e.g. NE 1/153).
        /// </summary>
        /// <returns>Null when the origin was added. The error, otherwise, in which case the document is created without the origin.</returns>
        private string? AddOriginReference(ItemTransactionDocument document, string? originatingON)
        {
            // No origin given is not an error, and the post goes on without references.
            if (string.IsNullOrWhiteSpace(originatingON))
                return null;

            // The same message is returned for every failure below, whether bad format, unknown
            // type or a document that was not found.
            string message = $"Origin document {originatingON} not found (OriginatingON must be \"TransDocument TransSerial/TransDocNumber\", e.g. \"NE 1/153\").";

            // Splits on spaces and slashes and drops empty pieces. "NE 1/153" gives ["NE", "1",
            // "153"], and so does "NE 1 / 153". "NE1/153" gives two pieces and is rejected.
            string[] parts = originatingON.Trim().Split(new char[] { ' ', '/' }, StringSplitOptions.RemoveEmptyEntries);
            // Needs exactly three pieces with a numeric series and number. "NE A/153" fails the
            // series parse and returns the message.
            if (parts.Length != 3 || !int.TryParse(parts[1], out int series) || !int.TryParse(parts[2], out int number))
                return message;

            // The first piece is matched against the configured document type keys, ignoring case.
            var xdDocType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.KeyId.Equals(parts[0], StringComparison.InvariantCultureIgnoreCase));
            if (xdDocType == null)
                return message;

            var provider = new SalesDocumentProvider(_DbContext);
            var identifier = new DocumentIdentifier(xdDocType.Id, series, number);

            ItemTransactionDocument? originDoc = null;
            // The XD class to load depends on the type's document kind. Any other kind leaves
            // originDoc null and returns the message.
            switch ((EDocumentType)xdDocType.DocumentType)
            {
                case EDocumentType.SalesDocument:
                    originDoc = provider.Get<SalesDocument>(identifier);
                    break;
                case EDocumentType.PurchaseDocument:
                    originDoc = provider.Get<PurchaseDocument>(identifier);
                    break;
                case EDocumentType.StockDocument:
                    originDoc = provider.Get<StockDocument>(identifier);
                    break;
            }

            if (originDoc == null)
                return message;

            //pairs the detail, respecting the order (for the origin documents with the same item in more than one line)
            var usedOriginLines = new HashSet<Guid>();
            foreach (var detail in document.Details)
            {
                // Each origin line is used once, in origin order. With origin lines X1, Y, X2 and
                // new lines X, X, the first X links to X1 and the second to X2. Lines whose item
                // appears in no unused origin line get no reference.
                var originDetail = originDoc.Details?.FirstOrDefault(fod => !usedOriginLines.Contains(fod.Guid) && string.Equals(fod.ItemKeyId, detail.ItemKeyId, StringComparison.InvariantCultureIgnoreCase));
                if (originDetail == null)
                    continue;

                usedOriginLines.Add(originDetail.Guid);
                // The detail's reference list is created only when missing, so references already
                // on the detail are kept.
                detail.DetailReferences ??= new List<DocumentReferenceBE>();

                // Records the origin and destination document and line Guids, both quantities and
                // a Transform relation. The new document's Guid must already be set, which
                // PostItemTransaction does before calling this.
                var reference = new DocumentReferenceBE
                {
                    OriginDocumentGuid = originDoc.Guid,
                    OriginBodyGuid = originDetail.Guid,
                    OriginDocIdentifier = identifier,
                    OriginalQuantity = originDetail.Quantity,
                    Quantity = detail.Quantity,
                    DestinationDocumentGuid = document.Guid,
                    DestinationBodyGuid = detail.Guid,
                    RelationType = DocumentRelationType.Transform
                };

                // The same reference object is added both to the line and to the document's
                // reference list.
                detail.DetailReferences.Add(reference);
                document.DocumentReferences.Add(reference);
            }

            // When no line could be paired, a single document-level Transform reference without
            // line Guids or quantities still ties the new document to its origin.
            if (usedOriginLines.Count == 0)
                document.DocumentReferences.Add(new DocumentReferenceBE
                {
                    OriginDocumentGuid = originDoc.Guid,
                    OriginDocIdentifier = identifier,
                    DestinationDocumentGuid = document.Guid,
                    RelationType = DocumentRelationType.Transform
                });

            // Success is null, matching the caller, which logs any returned text as a warning and
            // still saves the document.
            return null;
        }

        /// <summary>
        /// Obtains the ATDocCodeID (AT_ID) by communicating the document to the AT and updates it in the database.
        /// </summary>
        /// <returns>True when the document was submitted to the AT.</returns>
        private bool ObtainATCodeID(ItemTransactionDocument document)
        {
            // Any response other than OK ends in an exception, so callers receive either true or
            // an exception.
            var transDoc = new TransportationWebService(document);
            // Certificate paths are fixed before the call to the web service, which uses them when
            // sending.
            SetATCertificatePaths(transDoc);

            // The response is read as a string array: index 0 holds the status, index 2 the error
            // text, and index 4 the AT code on success.
            var resp = transDoc.ValidaEnvio();
            if (resp == null)
                throw new Exception("ERRO: Webservice não retornou resposta.");

            // On OK the code is written to the database by number, series and type, and copied to
            // the in-memory document only when that update reports success.
            if (resp[0] == "OK")
            {
                if (new TransportationDocumentProvider(_DbContext).UpdateATDocCodeID(document.Number, document.Series, document.Type, resp[4]))
                    document.ATDocCodeId = resp[4];

                return true;
            }

            // Statuses beginning with TIMEOUT or ERROR are thrown as they are. Any other non-OK
            // status is thrown with the text from index 2.
            if (resp[0].StartsWith("TIMEOUT") || resp[0].StartsWith("ERROR"))
                throw new Exception(resp[0]);

            throw new Exception($"ERRO: {resp[2]}");
        }

        /// <summary>
        /// Makes the relative certificate paths (.cer and .pfx files) of the AT web service absolute, resolved against the XD folder instead of the process working directory.
        /// </summary>
        private void SetATCertificatePaths(TransportationWebService webService)
        {
            // The folder containing the XD assembly that defines TransportationWebService is the
            // base for the relative certificate paths.
            string appFolder = Path.GetDirectoryName(typeof(TransportationWebService).Assembly.Location)!;

            //the underlying ATWebService instance holds the configured paths
            object atService = typeof(TransportationWebService).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Where(f => typeof(XDPeople.Utils.ATWebService).IsAssignableFrom(f.FieldType))
                .Select(f => f.GetValue(webService))
                .FirstOrDefault(v => v != null)! ?? throw new Exception($"ERRO: XD {nameof(TransportationWebService)} has no ATWebService. The XD version may have changed.");

            // Collects name=old value pairs for the log line at the end.
            var changes = new List<string>();

            // Walks from the runtime type up to, but not including, object. DeclaredOnly makes
            // each level return only its own fields, so private fields declared on base classes
            // are reached as well.
            for (Type? type = atService.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly).Where(f => f.FieldType == typeof(string)))
                {
                    var value = field.GetValue(atService) as string;
                    // Blank values and already absolute paths are skipped. A second call therefore
                    // leaves paths that were already fixed unchanged.
                    if (string.IsNullOrWhiteSpace(value) || Path.IsPathRooted(value))
                        continue;

                    // Only string fields ending in .cer or .pfx, in any case, are treated as
                    // certificate paths. Other relative strings are left alone.
                    if (value.EndsWith(".cer", StringComparison.OrdinalIgnoreCase) || value.EndsWith(".pfx", StringComparison.OrdinalIgnoreCase))
                    {
                        // A value "cert.pfx" becomes the assembly folder combined with "cert.pfx".
                        // The change is made on the live service object that the web service uses.
                        field.SetValue(atService, Path.Combine(appFolder, value));
                        changes.Add($"{field.Name}={value}");
                    }
                }
            }

            // Logged even when nothing changed, with "(none)" in place of the list.
            this.SmartApp.Logger.Info($"{nameof(ItemTransactionController)}->{nameof(SetATCertificatePaths)}: XD folder: {appFolder}. Fields made absolute: {(changes.Count > 0 ? string.Join(", ", changes) : "(none)")}");
        }

        /// <summary>
        /// Loads the document into the ref parameter so the caller can tell a missing document
        /// (null) from a mapped result. The returned T comes from mapping that document with the
        /// configured AutoMapper profile.
        /// </summary>
        private T Get<T>(EDocumentType documentType, ref ItemTransactionDocument itemTransactionDocument, SalesDocumentProvider provider, DocumentIdentifier identifier)
        {
            // Only the three document kinds are handled. Another value leaves the ref parameter as
            // the caller passed it.
            switch (documentType)
            {
                case EDocumentType.SalesDocument:
                    itemTransactionDocument = provider.Get<SalesDocument>(identifier);
                    break;
                case EDocumentType.PurchaseDocument:
                    itemTransactionDocument = provider.Get<PurchaseDocument>(identifier);
                    break;
                case EDocumentType.StockDocument:
                    itemTransactionDocument = provider.Get<StockDocument>(identifier);
                    break;
            }

            //obtain the details batches (the list of details of a document does not include them)
            if (itemTransactionDocument?.Details != null)
            {
                // Batches are loaded detail by detail through the provider, because the details
                // list of a loaded document does not carry them.
                foreach (var detail in itemTransactionDocument.Details)
                {
                    provider.GetDetailBatches(detail);
                }
            }

            JsonSerializerSettings jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Error = (sender, args) =>
                {
                    args.ErrorContext.Handled = true;
                }
            };

            JsonConvert.SerializeObject(itemTransactionDocument, jsonSettings);

            // A fresh mapper is created from the shared configuration on each call.
            return SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper().Map<T>(itemTransactionDocument);
        }

        /// <summary>
        /// Get List.
        /// </summary>
        public SmartResponse GetList()
        {
            // Returns OK with no data. The catch only turns an exception into a GetFailed
            // response.
            try
            {
                return new SmartResponse
                {
                    Status = System.Net.HttpStatusCode.OK,
                    Data = null
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().GetFailed(Entity, ex.Message);
            }
        }

        /// <summary>
        /// Get.
        /// </summary>
        public SmartResponse Get<T>(string transDoc, string transSerial, double transDocNumber, bool printDocument = false)
        {
            try
            {
                // The type key is matched ignoring case. An unknown type, a kind other than sales,
                // purchase or stock, or a non-numeric series each give the same NotFound response.
                var xdDocType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.KeyId.Equals(transDoc, StringComparison.InvariantCultureIgnoreCase));
                if (xdDocType == null)
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");
                }

                EDocumentType documentType = (EDocumentType)xdDocType.DocumentType;
                if (documentType != EDocumentType.SalesDocument && documentType != EDocumentType.PurchaseDocument && documentType != EDocumentType.StockDocument)
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");
                }

                if (!int.TryParse(transSerial, out int series))
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");
                }

                ItemTransactionDocument? itemTransactionDocument = null;
                var provider = new SalesDocumentProvider(_DbContext);
                // Convert.ToInt32 rounds the double to the nearest integer, with halves going to
                // the even one: 153.4 gives 153, 152.5 gives 152 and 153.5 gives 154. Values
                // outside the int range throw and end in GetFailed.
                var key = new DocumentIdentifier(xdDocType.Id, series, Convert.ToInt32(transDocNumber));
                // The mapped item is produced before the null check, so T comes from mapping
                // whatever the provider returned.
                T item = Get<T>(documentType, ref itemTransactionDocument, provider, key);

                // A document that does not exist is reported as NotFound even though mapping has
                // already run.
                if (itemTransactionDocument == null)
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");
                }

                return new SmartResponse
                {
                    Status = System.Net.HttpStatusCode.OK,
                    Data = item
                };
            }
            catch (Exception ex)
            {
                // Errors are logged and returned as GetFailed with the exception message.
                SmartApp.Logger.Error(ex);
                return new SmartResponse().GetFailed(Entity, string.Empty, ex.Message);
            }
        }

        /// <summary>
        /// Same lookup as the other Get, except that the document key comes from a contract
        /// reference stored on the document instead of a number.
        /// </summary>
        public SmartResponse Get<T>(string transDoc, string transSerial, string contractReferenceNumber, bool printDocument = false)
        {
            try
            {
                var xdDocType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.KeyId.Equals(transDoc, StringComparison.InvariantCultureIgnoreCase));
                if (xdDocType == null)
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: " + transDoc + ". TransSerial: " + transSerial + ". ContractReferenceNumber: " + contractReferenceNumber);
                }

                EDocumentType documentType = (EDocumentType)xdDocType.DocumentType;
                if (documentType != EDocumentType.SalesDocument && documentType != EDocumentType.PurchaseDocument && documentType != EDocumentType.StockDocument)
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: " + transDoc + ". TransSerial: " + transSerial + ". ContractReferenceNumber: " + contractReferenceNumber);
                }

                if (!int.TryParse(transSerial, out int Serie))
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: " + transDoc + ". TransSerial: " + transSerial + ". ContractReferenceNumber: " + contractReferenceNumber);
                }

                ItemTransactionDocument itemTransactionDocument = null;
                var provider = new SalesDocumentProvider(_DbContext);
                DocumentIdentifier key = null;

                // With a contract reference, the provider returns the key of the document of that
                // type and series carrying it, or null, which gives NotFound. With an empty
                // reference the key stays null when it is passed on.
                if (!String.IsNullOrEmpty(contractReferenceNumber))
                {
                    key = provider.AlreadyExistExtraDocReference(xdDocType.Id, Serie, contractReferenceNumber);
                    if (key == null)
                    {
                        return new SmartResponse().NotFound(Entity, $"TransDoc: " + transDoc + ". TransSerial: " + transSerial + ". ContractReferenceNumber: " + contractReferenceNumber);
                    }
                }

                // Loads by the resolved key and maps to T, as in the number-based overload.
                T item = Get<T>(documentType, ref itemTransactionDocument, provider, key);

                if (itemTransactionDocument == null)
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: " + transDoc + ". TransSerial: " + transSerial + ". ContractReferenceNumber: " + contractReferenceNumber);
                }

                return new SmartResponse
                {
                    Status = System.Net.HttpStatusCode.OK,
                    Data = item
                };
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex);
                return new SmartResponse().GetFailed(Entity, string.Empty, ex.Message);
            }
        }

        /// <summary>        
        /// PostItemTransaction.
        /// </summary>
        public SmartResponse PostItemTransaction(ItemTransaction itemTransaction, bool isNew, bool communicateToAT = false, bool skipSDR = false)
        {
            try
            {
                // A new mapper per request, built from the same configuration that Get<T> uses.
                var mapper = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper();

                // The request's TransDocument must be a configured type key of kind sales,
                // purchase or stock, or the post ends with NotFound before anything is mapped.
                var xdDocType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.KeyId.Equals(itemTransaction.TransDocument, StringComparison.InvariantCultureIgnoreCase));
                if (xdDocType == null)
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: {itemTransaction.TransDocument}. TransSerial: {itemTransaction.TransSerial}. TransDocNumber: {itemTransaction.TransDocNumber}");
                }

                EDocumentType documentType = (EDocumentType)xdDocType.DocumentType;
                if (documentType != EDocumentType.SalesDocument && documentType != EDocumentType.PurchaseDocument && documentType != EDocumentType.StockDocument)
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: {itemTransaction.TransDocument}. TransSerial: {itemTransaction.TransSerial}. TransDocNumber: {itemTransaction.TransDocNumber}");
                }

                ItemTransactionDocument? document = null;
                // Maps the request onto the XD class matching the type's kind. The three-way check
                // above guarantees one of these cases runs.
                switch (documentType)
                {
                    case EDocumentType.SalesDocument:
                        document = mapper.Map<SalesDocument>(itemTransaction);
                        break;
                    case EDocumentType.PurchaseDocument:
                        document = mapper.Map<PurchaseDocument>(itemTransaction);
                        break;
                    case EDocumentType.StockDocument:
                        document = mapper.Map<StockDocument>(itemTransaction);
                        break;
                }

                // Define required identifiers.
                document.Guid = Guid.NewGuid();
                // Type and TypeEntity come from the configured type. The series entity is looked
                // up by the numeric TransSerial, and Series is set only when it is found. A
                // non-numeric TransSerial throws here and ends in the outer PostFailed.
                document.Type = xdDocType.Id;
                document.TypeEntity = xdDocType;
                document.SeriesEntity = GlobalVars.GlobalListXConfigDocumentsSeries.Find(ds => ds.Id == Convert.ToInt32(itemTransaction.TransSerial));
                if (document.SeriesEntity != null)
                {
                    document.Series = document.SeriesEntity.Id;
                }

                // When the mapped region's Id is in the global list, it is replaced by that
                // configured instance. Otherwise the mapped region is kept, and LoadDefaultValues
                // replaces it if its Id is 0.
                document.TaxRegion = GlobalVars.GlobalListRegions.Exists(tr => tr.Id == document.TaxRegion.Id) ? GlobalVars.GlobalListRegions.First(tr => tr.Id == document.TaxRegion.Id) : document.TaxRegion;

                // Set document entity.
                if (!string.IsNullOrWhiteSpace(itemTransaction.PartyID) && GlobalVars.GlobalDictionaryEntities.ContainsKey(itemTransaction.PartyID))
                {
                    // The party is attached only when PartyID is non-blank and present in the
                    // cached entity dictionary. Otherwise the mapped entity stays.
                    document.Entity = GlobalVars.GlobalDictionaryEntities[itemTransaction.PartyID];
                }

                // The manager is created for the document's kind on the controller's context, and
                // gets the document only after all preparation steps below.
                SalesDocumentManager documentManager = new SalesDocumentManager(_DbContext!, documentType);
                // Marks whether the save creates a new document. For a new one, the number
                // assigned by the save is copied back to the response further down.
                document.IsNew = isNew;
                
                // Checks the requested salesman before LoadDefaultValues, which would otherwise
                // replace an unknown or inactive id with the first active employee without telling
                // the caller.
                int requestedSalesmanId = document.SalesMan?.Id > 0 ? document.SalesMan.Id : document.SalesManId;
                if (requestedSalesmanId > 0 && !GlobalVars.GlobalListEmployee.Any(a => a.Id == requestedSalesmanId && !a.Inactive))
                {
                    return new SmartResponse { Status = System.Net.HttpStatusCode.BadRequest, Data = string.Format("Salesman {0} not found or inactive.", requestedSalesmanId) };
                }

                // Order matters: defaults fill TaxRegion, detail Guids and warehouses, which the
                // tax, lot and origin steps after it depend on.
                LoadDefaultValues(document, itemTransaction.DefaultWarehouse);
                // Taxes are resolved before Calculate, so the totals use the configured rates.
                SetItemTaxes(document);
                // Extra fields are written onto the document before it is saved.
                SetExtraFields(document, itemTransaction.ExtraFieldList);

                // A lot error stops the post and is returned as it is, before the document reaches
                // the manager.
                SmartResponse? invalidLot = ApplyLots(document, itemTransaction.Details);
                if (invalidLot != null)
                    return invalidLot;

                // A bad or unknown origin does not stop the post. It is logged as a warning and
                // the document is saved without origin references.
                string? originError = AddOriginReference(document, itemTransaction.OriginatingON);
                if (originError != null)
                    this.SmartApp.Logger.Warn($"{nameof(ItemTransactionController)}->{nameof(PostItemTransaction)}: {originError} The document is created without origin.");

                // From here on the manager works on this document. Calculate, the eco tax step,
                // Validate and Save all act on it.
                documentManager.CurrentDocument = document;
                try
                {
                    // The first calculation runs before eco tax lines are added, so HandleEcotaxes
                    // sees calculated lines.
                    documentManager.Calculate();

                    // Eco tax lines are added only for sales and purchase documents, and only when
                    // the caller did not ask to skip them with skipSDR.
                    if (!skipSDR && (documentType == EDocumentType.SalesDocument || documentType == EDocumentType.PurchaseDocument))
                    {
                        // Comparing the count before and after shows whether any eco tax line was
                        // added, and only then is a second calculation paid for.
                        int detailsBefore = document.Details.Count;
                        AddEcoTaxLines(documentManager, document);

                        //the new eco tax lines need to be part of the calculation before the validation of the document
                        if (document.Details.Count != detailsBefore)
                            documentManager.Calculate();
                    }

                    // The relevant date
                    if (itemTransaction.DeferredPaymentDate != DateTime.MinValue)
                    {
                        // An explicit deferred payment date wins. Otherwise a due date earlier
                        // than the creation day is rebuilt from the creation day.
                        document.DueDate = itemTransaction.DeferredPaymentDate;
                    }
                    else if (document.DueDate < document.CreateDate.Date)
                    {
                        // A creation day D with a payment mode whose IncrementDays is 30 gives a
                        // due date of D plus 30 days. Without a payment mode, the due date is the
                        // creation day itself.
                        document.DueDate = document.CreateDate.Date.AddDays(document.PaymentMode?.IncrementDays ?? 0);
                    }

                    // Always need to specify UnloadPlaceDate, as this field isn't by default nullable.
                    if (document.UnloadPlaceDate == DateTime.MinValue)
                    {
                        // A missing unload date becomes the day after the load date, or the day
                        // after now when there is no load date, with the time cut to midnight.
                        document.UnloadPlaceDate = (document.LoadPlaceDate != DateTime.MinValue ? document.LoadPlaceDate : DateTime.Now).AddDays(1).Date;
                    }

                    // Validate.
                    documentManager.Validate();

                    // Save.
                    if (!documentManager.Save())
                    {
                        // Save returning false gives a 500 with a generic message. Validation
                        // problems are thrown and handled by the catch blocks below.
                        return new SmartResponse
                        {
                            Status = System.Net.HttpStatusCode.InternalServerError,
                            Data = "Unspecified error saving transaction."
                        };
                    }

                    // For new documents the number assigned by the save replaces the one in the
                    // request, and the request object is what the response returns.
                    if (isNew)
                    {
                        itemTransaction.TransDocNumber = document.Number;
                    }

                    // AT communication runs only after a successful save, so a failure here never
                    // undoes the saved document.
                    if (communicateToAT)
                    {
                        try
                        {
                            // Throws on any non-OK response, and the catch below turns that into a
                            // log entry only.
                            bool submittedToAT = ObtainATCodeID(document);

                            // The response object carries the AT code. It stays empty when the
                            // database update in ObtainATCodeID did not succeed.
                            itemTransaction.ATDocCodeId = document.ATDocCodeId;

                            this.SmartApp.Logger.Info($"{nameof(ItemTransactionController)}->{nameof(PostItemTransaction)}: AT communication for TransDoc: {itemTransaction.TransDocument}. TransSerial: {itemTransaction.TransSerial}. TransDocNumber: {itemTransaction.TransDocNumber}. Submitted: {submittedToAT}. ATDocCodeId: {document.ATDocCodeId}");
                        }
                        catch (Exception ex)
                        {
                            //the transaction is already saved; the failure is reported in the log to allow its re-communication
                            this.SmartApp.Logger.Error(ex, $"{nameof(ItemTransactionController)}->{nameof(PostItemTransaction)}: AT communication failed for TransDoc: {itemTransaction.TransDocument}. TransSerial: {itemTransaction.TransSerial}. " +
                                $"TransDocNumber: {itemTransaction.TransDocNumber}. {ex.Message}" + (ex.InnerException != null ? $". InnerException: {ex.InnerException.Message}" : string.Empty));
                        }
                    }
                }
                catch (DocumentValidationException dex)
                {
                    // Validation errors from Calculate, Validate or Save become a 500 with the
                    // exception message, without logging.
                    return new SmartResponse
                    {
                        Status = System.Net.HttpStatusCode.InternalServerError,
                        Data = dex.Message
                    };
                }
                catch (Exception ex)
                {
                    // Any other failure inside the manager steps is also returned as a 500 with
                    // its message and is not logged.
                    return new SmartResponse
                    {
                        Status = System.Net.HttpStatusCode.InternalServerError,
                        Data = ex.Message
                    };
                }

                // Success returns the request object itself, now holding the assigned number and,
                // when requested, the AT code.
                return new SmartResponse
                {
                    Status = System.Net.HttpStatusCode.OK,
                    Data = itemTransaction
                };
            }
            catch (Exception ex)
            {
                // Failures before the manager steps, such as mapping or series parsing, are logged
                // and returned as PostFailed.
                SmartApp.Logger.Error(ex);
                return new SmartResponse().PostFailed(Entity, ex.Message);
            }
        }

        /// <summary>        
        /// PostStockTransaction.        
        /// </summary>
        public SmartResponse PostStockTransaction(StockTransaction itemTransaction, bool isNew)
        {
            // Follows PostItemTransaction but without the salesman check, extra fields, origin
            // references, eco tax lines, due and unload dates or AT communication, and with no
            // default warehouse passed to LoadDefaultValues.
            try
            {
                var mapper = SmartApp.SageControllers.RepositoriesMappingProfile.Configuration.CreateMapper();

                var xdDocType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.KeyId.Equals(itemTransaction.TransDocument, StringComparison.InvariantCultureIgnoreCase));
                if (xdDocType == null)
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: {itemTransaction.TransDocument}. TransSerial: {itemTransaction.TransSerial}. TransDocNumber: {itemTransaction.TransDocNumber}");
                }

                EDocumentType documentType = (EDocumentType)xdDocType.DocumentType;
                if (documentType != EDocumentType.SalesDocument && documentType != EDocumentType.PurchaseDocument && documentType != EDocumentType.StockDocument)
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: {itemTransaction.TransDocument}. TransSerial: {itemTransaction.TransSerial}. TransDocNumber: {itemTransaction.TransDocNumber}");
                }

                ItemTransactionDocument? document = null;
                switch (documentType)
                {
                    case EDocumentType.SalesDocument:
                        document = mapper.Map<SalesDocument>(itemTransaction);
                        break;
                    case EDocumentType.PurchaseDocument:
                        document = mapper.Map<PurchaseDocument>(itemTransaction);
                        break;
                    case EDocumentType.StockDocument:
                        document = mapper.Map<StockDocument>(itemTransaction);
                        break;
                }

                // Define required identifiers.
                document.Guid = Guid.NewGuid();
                document.Type = xdDocType.Id;
                document.TypeEntity = xdDocType;
                document.SeriesEntity = GlobalVars.GlobalListXConfigDocumentsSeries.Find(ds => ds.Id == Convert.ToInt32(itemTransaction.TransSerial));
                if (document.SeriesEntity != null)
                {
                    document.Series = document.SeriesEntity.Id;
                }

                // Uses null-conditional access, so a document mapped without a region keeps its
                // null region here and gets one from LoadDefaultValues.
                document.TaxRegion = GlobalVars.GlobalListRegions.Exists(tr => tr.Id == document.TaxRegion?.Id) ? GlobalVars.GlobalListRegions.First(tr => tr.Id == document.TaxRegion?.Id) : document.TaxRegion;

                // Set document entity.
                if (GlobalVars.GlobalDictionaryEntities.ContainsKey(itemTransaction.PartyID.ToString()))
                {
                    // PartyID is converted to text to look up the cached entity. A party not in
                    // the dictionary keeps the mapped entity.
                    document.Entity = GlobalVars.GlobalDictionaryEntities[itemTransaction.PartyID.ToString()];
                }

                SalesDocumentManager documentManager = new SalesDocumentManager(_DbContext!, documentType);
                document.IsNew = isNew;

                // Without a default warehouse argument, details without a warehouse take the
                // warehouse with Id 0 if configured, otherwise the first configured one.
                LoadDefaultValues(document);
                // Taxes are set after the defaults, since they depend on the region the defaults
                // resolve.
                SetItemTaxes(document);

                // Lots are matched to details by position, exactly as in PostItemTransaction.
                SmartResponse? invalidLot = ApplyLots(document, itemTransaction.Details);
                if (invalidLot != null)
                    return invalidLot;

                documentManager.CurrentDocument = document;
                try
                {
                    // A single calculation is enough here, because no lines are added after it.
                    documentManager.Calculate();

                    // Validate.
                    documentManager.Validate();

                    // Save.
                    if (!documentManager.Save())
                    {
                        return new SmartResponse
                        {
                            Status = System.Net.HttpStatusCode.InternalServerError,
                            Data = "Unspecified error saving transaction."
                        };
                    }

                    if (isNew)
                    {
                        itemTransaction.TransDocNumber = document.Number;
                    }
                }
                catch (DocumentValidationException dex)
                {
                    return new SmartResponse
                    {
                        Status = System.Net.HttpStatusCode.InternalServerError,
                        Data = dex.Message
                    };
                }
                catch (Exception ex)
                {
                    return new SmartResponse
                    {
                        Status = System.Net.HttpStatusCode.InternalServerError,
                        Data = ex.Message
                    };
                }

                return new SmartResponse
                {
                    Status = System.Net.HttpStatusCode.OK,
                    Data = itemTransaction
                };
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex);
                return new SmartResponse().PostFailed(Entity, ex.Message);
            }
        }

        /// <summary>
        /// Delete.
        /// </summary>
        public SmartResponse Delete(DocumentTypeEnum docType, string transDoc, string transSerial, double transDocNumber)
        {
            try
            {
                var xdDocType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.KeyId.Equals(transDoc, StringComparison.InvariantCultureIgnoreCase));
                if (xdDocType == null)
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");
                }

                EDocumentType documentType = (EDocumentType)xdDocType.DocumentType;
                if (documentType != EDocumentType.SalesDocument && documentType != EDocumentType.PurchaseDocument && documentType != EDocumentType.StockDocument)
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");
                }

                if (!int.TryParse(transSerial, out int series))
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");
                }

                // The document is located by type, numeric series and the rounded number, as in
                // Get.
                var provider = new SalesDocumentProvider(_DbContext);
                var key = new DocumentIdentifier(xdDocType.Id, series, Convert.ToInt32(transDocNumber));

                ItemTransactionDocument? itemTransactionDocument = null;
                switch (documentType)
                {
                    case EDocumentType.SalesDocument:
                        itemTransactionDocument = provider.Get<SalesDocument>(key);
                        break;
                    case EDocumentType.PurchaseDocument:
                        itemTransactionDocument = provider.Get<PurchaseDocument>(key);
                        break;
                    case EDocumentType.StockDocument:
                        itemTransactionDocument = provider.Get<StockDocument>(key);
                        break;
                }

                if (itemTransactionDocument == null)
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");
                }
                // The manager is built with the loaded document as its current document, which
                // Void then acts on.
                SalesDocumentManager documentManager = new SalesDocumentManager(_DbContext, documentType)
                {
                    CurrentDocument = itemTransactionDocument
                };

                FunctionResponse response = new FunctionResponse(true);

                if (response.Success)
                {
                    // The document is voided through the manager rather than removed, and success
                    // returns OK with no data.
                    documentManager.Void();
                }
                else
                {
                    return new SmartResponse
                    {
                        Status = System.Net.HttpStatusCode.InternalServerError,
                        Data = response.GetErrorMessage()
                    };
                }

                return new SmartResponse
                {
                    Status = System.Net.HttpStatusCode.OK
                };
            }
            catch (Exception ex)
            {
                // Any exception, including a failing Void, becomes DeleteFailed with the exception
                // message and is not logged.
                return new SmartResponse().DeleteFailed(Entity, string.Empty, ex.Message);
            }
        }

        /// <summary>
        /// CommunicateTransDocToAT.
        /// </summary>
        public SmartResponse CommunicateTransDocToAT(string transDoc, string transSerial, double transDocNumber)
        {
            // Logged at the start and at the end, so each AT send leaves a pair of log lines for
            // that document.
            this.SmartApp.Logger.Info($"{nameof(ItemTransactionController)}->{nameof(CommunicateTransDocToAT)}: Starting communication for TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");

            try
            {
                var xdDocType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.KeyId.Equals(transDoc, StringComparison.InvariantCultureIgnoreCase));
                if (xdDocType == null)
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");
                }

                EDocumentType documentType = (EDocumentType)xdDocType.DocumentType;
                if (documentType != EDocumentType.SalesDocument && documentType != EDocumentType.PurchaseDocument && documentType != EDocumentType.StockDocument)
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");
                }

                if (!int.TryParse(transSerial, out int series))
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");
                }

                var provider = new SalesDocumentProvider(_DbContext);
                var key = new DocumentIdentifier(xdDocType.Id, series, Convert.ToInt32(transDocNumber));

                ItemTransactionDocument? itemTransactionDocument = null;
                switch (documentType)
                {
                    case EDocumentType.SalesDocument:
                        itemTransactionDocument = provider.Get<SalesDocument>(key);
                        break;
                    case EDocumentType.PurchaseDocument:
                        itemTransactionDocument = provider.Get<PurchaseDocument>(key);
                        break;
                    case EDocumentType.StockDocument:
                        itemTransactionDocument = provider.Get<StockDocument>(key);
                        break;
                }

                if (itemTransactionDocument == null)
                {
                    return new SmartResponse().NotFound(Entity, $"TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");
                }

                // Uses the same AT path as PostItemTransaction, but here a failure is not
                // swallowed: it reaches the catch below and is returned to the caller.
                bool submittedToAT = ObtainATCodeID(itemTransactionDocument);

                this.SmartApp.Logger.Info($"{nameof(ItemTransactionController)}->{nameof(CommunicateTransDocToAT)}: Finished for TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}. Submitted: {submittedToAT}. ATDocCodeId: {itemTransactionDocument.ATDocCodeId}");

                // Returns the transmission status text and the AT code held on the loaded document
                // after ObtainATCodeID.
                return new SmartResponse
                {
                    Status = System.Net.HttpStatusCode.OK,
                    Data = new CommunicateTransDocToATResponse
                    {
                        TransmissionStatus = submittedToAT ? "TransmissionStatusWebserviceSubmitedToAT" : "TransmissionStatusNone",
                        ATDocCodeId = itemTransactionDocument.ATDocCodeId
                    }
                };
            }
            catch (Exception ex)
            {
                this.SmartApp.Logger.Error(ex, $"{nameof(ItemTransactionController)}->{nameof(CommunicateTransDocToAT)}: Error for TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}. {ex.Message}" + (ex.InnerException != null ? $". InnerException: {ex.InnerException.Message}" : string.Empty));
                // The returned message adds the inner exception's message when there is one,
                // matching the log entry.
                return new SmartResponse().GetFailed(Entity, string.Empty, ex.InnerException != null ? ex.Message + ". InnerException: " + ex.InnerException.Message : ex.Message);
            }
        }

        /// <summary>
        /// Print.
        /// </summary>
        public SmartResponse Print(string transDoc, string transSerial, double transDocNumber)
        {
            // Exports a PDF and returns it as base64. Both entry points run through the same print
            // queue.
            return ExecuteInPrintQueue(() => PrintInternal(transDoc, transSerial, transDocNumber, false));
        }

        /// <summary>
        /// Prints the invoice on the terminal's printer configured.
        /// </summary>
        public SmartResponse PrintToPrinter(string transDoc, string transSerial, double transDocNumber)
        {
            // Sends the document to the printer configured for its layout instead of exporting a
            // PDF.
            return ExecuteInPrintQueue(() => PrintInternal(transDoc, transSerial, transDocNumber, true));
        }

        /// <summary>
        /// Runs the print operation through PrintQueue.Execute. A TimeoutException gets its own
        /// message, and any other exception is reported with its inner message appended when
        /// present.
        /// </summary>
        private static SmartResponse ExecuteInPrintQueue(Func<SmartResponse> printOperation)
        {
            try
            {
                return PrintQueue.Execute(printOperation);
            }
            catch (TimeoutException timeoutEx)
            {
                return new SmartResponse().GetFailed("Impressao", $"Print operation timed out: {timeoutEx.Message}");
            }
            catch (Exception ex)
            {
                string innerMessage = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                return new SmartResponse().GetFailed("Impressao", $"Message: {ex.Message}" + (!string.IsNullOrEmpty(innerMessage) ? $". InnerException: {innerMessage}" : string.Empty));
            }
        }

        /// <summary>
        /// Shared by both entry points. sendToPrinter chooses between sending to the printer and
        /// exporting a PDF.
        /// </summary>
        private SmartResponse PrintInternal(string transDoc, string transSerial, double transDocNumber, bool sendToPrinter)
        {
            var xdDocType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.KeyId.Equals(transDoc, StringComparison.InvariantCultureIgnoreCase));
            if (xdDocType == null)
            {
                return new SmartResponse().NotFound(Entity, $"TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");
            }

            EDocumentType documentType = (EDocumentType)xdDocType.DocumentType;
            if (documentType != EDocumentType.SalesDocument && documentType != EDocumentType.PurchaseDocument && documentType != EDocumentType.StockDocument)
            {
                return new SmartResponse().NotFound(Entity, $"TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");
            }

            if (!int.TryParse(transSerial, out int series))
            {
                return new SmartResponse().NotFound(Entity, $"TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");
            }

            ItemTransactionDocument? itemTransactionDocument = null;
            // Remembers the XD class that was loaded, because the default layout path depends on
            // it.
            Type? itemTransactionDocumentType = null;
            var provider = new SalesDocumentProvider(_DbContext);
            var key = new DocumentIdentifier(xdDocType.Id, series, Convert.ToInt32(transDocNumber));
            switch (documentType)
            {
                case EDocumentType.SalesDocument:
                    itemTransactionDocument = provider.Get<SalesDocument>(key);
                    itemTransactionDocumentType = typeof(SalesDocument);
                    break;
                case EDocumentType.PurchaseDocument:
                    itemTransactionDocument = provider.Get<PurchaseDocument>(key);
                    itemTransactionDocumentType = typeof(PurchaseDocument);
                    break;
                case EDocumentType.StockDocument:
                    itemTransactionDocument = provider.Get<StockDocument>(key);
                    itemTransactionDocumentType = typeof(StockDocument);
                    break;
            }

            if (itemTransactionDocument == null)
                return new SmartResponse().NotFound(Entity, $"TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");

            // Get customized print out configuration.
            List<DocPrintConfig>? docPrintConfigList = IniFile.TerminalConfiguration.ListDocPrintConfig?.ListPrintConfig?.FindAll(x => x.DocId == itemTransactionDocument.Type);
            // A terminal without print configuration gives an empty list, so the default layout
            // step below still applies.
            if (docPrintConfigList == null)
                docPrintConfigList = new List<DocPrintConfig>();

            var layoutProvider = new LayoutProvider(_DbContext);
            var tempFolder = Path.GetTempPath();
            Layout? layout;

            // Without a configured layout, the default invoice layout for the document class is
            // used, with the copy count taken from the type's Instances.
            if (docPrintConfigList.Count == 0)
            {
                var defaultLayout = layoutProvider.GetDefaultLayout(itemTransactionDocumentType.GetLayoutPath(), LayoutTypes.Invoice);
                if (defaultLayout != null)
                    docPrintConfigList.Add(new DocPrintConfig { LayoutId = defaultLayout.Guid, LayoutName = defaultLayout.Name, NumCopies = xdDocType.Instances });
            }

            // Execute print.
            foreach (DocPrintConfig docPrintConfig in docPrintConfigList)
            {
                // Layouts are tried in configuration order, and the first one that loads ends the
                // method in either mode. Later configured layouts are only reached when earlier
                // ones fail to load.
                layout = layoutProvider.Get(docPrintConfig.LayoutId);
                if (layout != null)
                {
                    if (sendToPrinter)
                    {
                        // The printer always gets one copy, without a dialog. HtmlPdf layouts
                        // print as Html and all others as Project.
                        var printingSetting = new PrintingSetting
                        {
                            PrintMode = PrintingMode.Printer,
                            PrinterName = docPrintConfig.Printer,
                            CopyNumber = 1,
                            ShowPrintDialog = false,
                            PrinterType = layout.ContentType == LayoutProjectType.HtmlPdf ? PrintingType.Html : PrintingType.Project
                        };

                        // A print failure is reported with the layout and printer names.
                        if (!PrintEngine.Print(itemTransactionDocument, layout, printingSetting))
                        {
                            return new SmartResponse().GetFailed("Impressao", $"Print failed for TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}. Layout: {docPrintConfig.LayoutName}. Printer: {docPrintConfig.Printer}");
                        }

                        // Returns right after the first successful print, without trying further
                        // layouts.
                        return new SmartResponse { Status = System.Net.HttpStatusCode.OK };
                    }

                    // A random file name in the system temp folder keeps concurrent requests from
                    // writing to the same file.
                    string filePath = Path.Combine(tempFolder, Path.GetRandomFileName() + ".pdf");

                    try
                    {
                        // The export honours the configured copy count. LayoutName carries the
                        // output file path for the export.
                        var printingSetting = new PrintingSetting
                        {
                            PrintMode = PrintingMode.Export,
                            ExportFormat = ExportFormats.Pdf,
                            CopyNumber = docPrintConfig.NumCopies,
                            LayoutName = filePath,
                            PrinterType = layout.ContentType == LayoutProjectType.HtmlPdf ? PrintingType.Html : PrintingType.Project
                        };

                        // Two checks: the export call reporting failure, and the export reporting
                        // success but leaving no file at the path.
                        if (!PrintEngine.Export(itemTransactionDocument, layout, printingSetting))
                        {
                            return new SmartResponse().GetFailed("Impressao", $"Export failed for TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}. Layout: {docPrintConfig.LayoutName}");
                        }

                        if (!File.Exists(printingSetting.LayoutName))
                        {
                            return new SmartResponse().GetFailed("Impressao", $"No PDF file generated for TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}. Layout: {docPrintConfig.LayoutName}");
                        }

                        // The file is read into the response before the finally block deletes it,
                        // because the return value is built before the finally runs. The file name
                        // offered to the caller is the layout name with ".pdf", not the temp name.
                        return new SmartResponse().OkWithoutSerializer(new
                        {
                            PdfFileName = docPrintConfig.LayoutName + ".pdf",
                            PdfBase64 = Convert.ToBase64String(File.ReadAllBytes(printingSetting.LayoutName))
                        });
                    }
                    finally
                    {
                        //cleanup only the temp file of this request (cleaning the whole temp folder could delete files of other concurrent requests)
                        try
                        {
                            // A failed delete is only logged and does not change the response
                            // already built.
                            if (File.Exists(filePath))
                                File.Delete(filePath);
                        }
                        catch (Exception ex)
                        {
                            this.SmartApp.Logger.Error($"{nameof(ItemTransactionController)}->{nameof(Print)}: could not delete temp file {filePath}: {ex.Message}");
                        }
                    }
                }
            }

            // Reached when the list is empty or none of its layouts could be loaded.
            return new SmartResponse().GetFailed("Impressao", $"No print layout found for TransDoc: {transDoc}. TransSerial: {transSerial}. TransDocNumber: {transDocNumber}");
        }

        /// <summary>
        /// Converts Sage payload to item transaction for XD.
        /// </summary>
        public SmartResponse PostPrepare(ItemTransaction itemTransaction, Supplier supplier, Customer customer, string partyOrganizationName, string partyAddressLine1, string partyAddressLine2, string partyPostalCode,
            string partyFedralTaxID, double paymentDiscountPercent1, double totalAmount, short taxableGroupID, bool useForeignTaxRate, bool checkIfContractNumberExists = false, bool replaceSKUByItemIDViaPOSIdentity = false,
            bool createNonExistingItems = true, bool patchCustomer = false, bool patchSupplier = false, int? actionPrint = default(int?), bool doNotUseForeignTaxRateAndIgnoreVAT = false)
        {
            // Starts as BadRequest and becomes OK only when the JSON is built. The finally block
            // then replaces Data with the collected validation text for any other status.
            SmartResponse? smartResponse = new SmartResponse() { Status = System.Net.HttpStatusCode.BadRequest };
            SupplierHelper? supplierHelper = new SupplierHelper(SmartApp);
            ItemHelper? itemHelper = new ItemHelper(SmartApp);
            CustomerHelper? customerHelper = new CustomerHelper(SmartApp);
            // Every failed check appends a line here, and that text becomes the response data when
            // the result is not OK.
            string validate = string.Empty;

            try
            {
                //check document type
                DocumentTypeEnum docType = TransGetType(itemTransaction.TransDocument);

                string originCountryID = string.Empty;
                string billToCountryID = string.Empty;
                string billingAddressCountryID = string.Empty;
                string shippingAddressCountryID = string.Empty;
                string taxExemptionReasonCode = string.Empty;
                List<string> taxExemptionReasonCodes = new List<string>();

                // The supplier's country becomes the load place country further down, and only
                // when the supplier has one.
                if (!string.IsNullOrEmpty(supplier.CountryID))
                    originCountryID = supplier.CountryID;

                // The bill-to country is the request's unload place country when set, otherwise
                // the customer's country. Without either, the method ends with a country-not-found
                // message.
                billToCountryID = !string.IsNullOrEmpty(itemTransaction.UnloadPlaceCountryID) ? itemTransaction.UnloadPlaceCountryID : customer.CountryID;

                // The billing and shipping country ids are captured before the zone step rewrites
                // the customer, then written back onto those addresses; an address whose country
                // was null gets an empty string.
                if (!string.IsNullOrEmpty(customer.BillingAddress?.CountryID))
                    billingAddressCountryID = customer.BillingAddress?.CountryID;

                if (!string.IsNullOrEmpty(customer.ShippingAddress?.CountryID))
                    shippingAddressCountryID = customer.ShippingAddress?.CountryID;

                if (!string.IsNullOrEmpty(billToCountryID))
                {
                    // The third argument tells whether any detail carries tax: rates 23 and 0 sum
                    // to 23 and give true, while all zero rates give false.
                    var customerZone = customerHelper.GetCustomerZone(billToCountryID, useForeignTaxRate, (itemTransaction.Details.Sum(s => s.TaxRate) > 0), doNotUseForeignTaxRateAndIgnoreVAT);
                    if (customerZone != null)
                    {
                        // The customer and the supplier both take the zone and the bill-to
                        // country, so both parties are created or updated with the same tax zone.
                        customer.ZoneID = customerZone.ZoneID;
                        customer.CountryID = billToCountryID;

                        if (customer.BillingAddress != null)
                            customer.BillingAddress.CountryID = billingAddressCountryID;

                        if (customer.ShippingAddress != null)
                            customer.ShippingAddress.CountryID = shippingAddressCountryID;

                        supplier.ZoneID = customerZone.ZoneID;
                        supplier.CountryID = billToCountryID;

                        DocumentTypeEnum customerSupplierDocType = TransGetType(itemTransaction.TransDocument);
                        Customer? getCustomer = null;

                        // The customer is fetched or created, with patchCustomer controlling
                        // updates. The result's status and identifying fields are added to the
                        // validation text whatever the outcome.
                        var CustomerResponse = customerHelper.GetOrCreateCustomer(customer, patchCustomer, true, true);
                        {
                            getCustomer = (Customer?)CustomerResponse.Data;
                            validate += $"Customer {CustomerResponse.Status}." +
                                $"ID: {getCustomer?.CustomerID}. Name: {getCustomer?.OrganizationName}. Email: {getCustomer?.Email}. FederalTaxId: {getCustomer?.FederalTaxId}." + Environment.NewLine;
                        }

                        // The supplier is fetched or created in the same way, with patchSupplier
                        // controlling updates.
                        Supplier? getSupplier = supplierHelper.GetOrCreateSupplier(supplier, patchSupplier, true, true);
                        {
                            if (docType != DocumentTypeEnum.OrderReceipt)
                            {
                                // && binds tighter than ||, so this reads as (customer found and
                                // Sales) or (supplier found and Purchase).
                                if (getCustomer != null && customerSupplierDocType == DocumentTypeEnum.Sales || getSupplier != null && customerSupplierDocType == DocumentTypeEnum.Purchase)
                                {
                                    bool submit = true;
                                    // With checkIfContractNumberExists, any status other than
                                    // NotFound from the contract check stops the build and copies
                                    // that status and its data into the result.
                                    if (checkIfContractNumberExists)
                                    {
                                        // Check if Contract Exist.
                                        TransactionHelper transactionHelper = new TransactionHelper(SmartApp);

                                        SmartResponse? smartResponseValidateContractNumber = null;
                                        smartResponseValidateContractNumber = transactionHelper.ContractNumberExists(docType, itemTransaction.TransDocument, itemTransaction.TransSerial, itemTransaction.ContractReferenceNumber);

                                        if (smartResponseValidateContractNumber.Status != System.Net.HttpStatusCode.NotFound)
                                        {
                                            validate += $"{smartResponseValidateContractNumber.Data}.{Environment.NewLine}";
                                            smartResponse.Status = smartResponseValidateContractNumber.Status;
                                            submit = false;
                                        }
                                    }

                                    if (submit)
                                    {
                                        submit = !taxExemptionReasonCodes.Any();

                                        if (submit)
                                        {
                                            //check if detail doesn't empty
                                            submit = itemTransaction.Details.Count > 0;
                                            if (submit)
                                            {
                                                //default values
                                                ItemTransaction? newItemToSend = null;
                                                bool itemFound = true;

                                                newItemToSend = new ItemTransaction();

                                                //Defaults                                                          
                                                newItemToSend.PartyID = docType == DocumentTypeEnum.Sales ? getCustomer?.CustomerID.ToString() : getSupplier?.SupplierID.ToString();
                                                newItemToSend.TransDocNumber = itemTransaction.TransDocNumber;
                                                newItemToSend.TransDocument = itemTransaction.TransDocument;
                                                newItemToSend.TransSerial = itemTransaction.TransSerial;
                                                newItemToSend.DefaultWarehouse = itemTransaction.DefaultWarehouse;
                                                newItemToSend.Tender = new Tender
                                                {
                                                    TenderID = itemTransaction.TenderID
                                                };
                                                newItemToSend.TransactionTaxIncluded = itemTransaction.TransactionTaxIncluded;
                                                // Unset dates in the request become the current
                                                // time: delivery here, creation, deferred payment
                                                // and system entry below.
                                                newItemToSend.ActualDeliveryDate = itemTransaction.ActualDeliveryDate != DateTime.MinValue ? itemTransaction.ActualDeliveryDate : DateTime.Now;
                                                newItemToSend.Details = new();
                                                newItemToSend.BaseCurrency = new Currency
                                                {
                                                    CurrencyID = itemTransaction.CurrencyID,
                                                };

                                                newItemToSend.ContractReferenceNumber = itemTransaction.ContractReferenceNumber;
                                                newItemToSend.Comments = itemTransaction.Comments;
                                                // The request's tax region wins. Otherwise the
                                                // customer zone id found above is used as the region
                                                // id.
                                                newItemToSend.TaxRegionId = !string.IsNullOrEmpty(itemTransaction.TaxRegionId) ? itemTransaction.TaxRegionId : customerZone.ZoneID.ToString();
                                                newItemToSend.Salesman = new Salesman
                                                {
                                                    SalesmanID = itemTransaction.SalesmanID,
                                                };
                                                newItemToSend.CreateDate = itemTransaction.InvoiceDate != DateTime.MinValue ? itemTransaction.InvoiceDate : DateTime.Now;
                                                newItemToSend.DeferredPaymentDate = itemTransaction.DeferredPaymentDate != DateTime.MinValue ? itemTransaction.DeferredPaymentDate : DateTime.Now;
                                                newItemToSend.SystemEntryDate = itemTransaction.InvoiceDate != DateTime.MinValue ? itemTransaction.InvoiceDate : DateTime.Now;
                                                // "#TransSerial#" in the origin is replaced by the
                                                // request's series, so "NE #TransSerial#/153" with
                                                // series "1" becomes "NE 1/153", the format
                                                // AddOriginReference parses.
                                                newItemToSend.OriginatingON = !string.IsNullOrEmpty(itemTransaction.OriginatingON) ? itemTransaction.OriginatingON.Replace("#TransSerial#", itemTransaction.TransSerial) : string.Empty;
                                                newItemToSend.TotalFreightAmount = itemTransaction.TotalFreightAmount;
                                                newItemToSend.TotalFreightAmountWithTax = itemTransaction.TotalFreightAmountWithTax;
                                                newItemToSend.TotalFreightAmountWithTaxItemID = itemTransaction.TotalFreightAmountWithTaxItemID;
                                                newItemToSend.UnloadPlaceCountryID = billToCountryID;
                                                newItemToSend.UnloadPlaceAddress = itemTransaction.UnloadPlaceAddress;
                                                // An unload address is built only when the request
                                                // or the customer's shipping address has a first
                                                // line. Each field falls back separately to the
                                                // shipping address, and the city always comes from
                                                // it.
                                                if (newItemToSend.UnloadPlaceAddress == null)
                                                {
                                                    if (!string.IsNullOrEmpty(itemTransaction.UnloadPlaceAddressLine1) || !string.IsNullOrEmpty(customer.ShippingAddress?.AddressLine1))
                                                    {
                                                        newItemToSend.UnloadPlaceAddress = new PartyAddress
                                                        {
                                                            AddressLine1 = !string.IsNullOrEmpty(itemTransaction.UnloadPlaceAddressLine1) ? itemTransaction.UnloadPlaceAddressLine1 : customer.ShippingAddress?.AddressLine1,
                                                            AddressLine2 = !string.IsNullOrEmpty(itemTransaction.UnloadPlaceAddressLine2) ? itemTransaction.UnloadPlaceAddressLine2 : customer.ShippingAddress?.AddressLine2,
                                                            PostalCode = !string.IsNullOrEmpty(itemTransaction.UnloadPlacePostalCode) ? itemTransaction.UnloadPlacePostalCode : customer.ShippingAddress?.PostalCode,
                                                            LocalityName = customer.ShippingAddress?.City,
                                                            CountryID = billToCountryID
                                                        };
                                                    }
                                                }

                                                // The request's party name, lines and postal code
                                                // override the defaults only when non-empty. The
                                                // name otherwise falls back to the customer's
                                                // organization name.
                                                if (!string.IsNullOrEmpty(partyOrganizationName))
                                                {
                                                    newItemToSend.PartyOrganizationName = partyOrganizationName;
                                                }
                                                else
                                                {
                                                    newItemToSend.PartyOrganizationName = customer.OrganizationName;
                                                }

                                                if (!string.IsNullOrEmpty(partyAddressLine1))
                                                    newItemToSend.PartyAddressLine1 = partyAddressLine1;

                                                if (!string.IsNullOrEmpty(partyAddressLine2))
                                                    newItemToSend.PartyAddressLine2 = partyAddressLine2;

                                                if (!string.IsNullOrEmpty(partyPostalCode))
                                                    newItemToSend.PartyPostalCode = partyPostalCode;

                                                if (!string.IsNullOrEmpty(billToCountryID))
                                                    newItemToSend.PartyCountryID = billToCountryID;

                                                // A total of exactly 0 is treated as not given and
                                                // left unset.
                                                if (totalAmount != default(double))
                                                    newItemToSend.TotalAmount = totalAmount;

                                                // A load address needs at least one address line and
                                                // a postal code. Its country is null when the
                                                // supplier has none.
                                                if (!string.IsNullOrEmpty(itemTransaction.LoadPlaceAddressLine1) || !string.IsNullOrEmpty(itemTransaction.LoadPlaceAddressLine2))
                                                {
                                                    if (!string.IsNullOrEmpty(itemTransaction.LoadPlacePostalCode))
                                                    {
                                                        newItemToSend.LoadPlaceAddress = new PartyAddress
                                                        {
                                                            AddressLine1 = itemTransaction.LoadPlaceAddressLine1,
                                                            AddressLine2 = itemTransaction.LoadPlaceAddressLine2,
                                                            PostalCode = itemTransaction.LoadPlacePostalCode,
                                                            CountryID = string.IsNullOrEmpty(originCountryID) ? null : originCountryID
                                                        };
                                                    }
                                                }

                                                List<ItemTransactionDetail> details = new();
                                                double quantity = -1;
                                                foreach (ItemTransactionDetail itemDetail in itemTransaction.Details)
                                                {
                                                    // The first detail that fails stops the loop, and no
                                                    // JSON is produced for the request.
                                                    if (!itemFound)
                                                        break;

                                                    Item? item = null;

                                                    quantity = itemDetail.Quantity;

                                                    short taxableGroupIDDetail = -1;

                                                    // With a detail group of 0 the line keeps -1, with
                                                    // -1 it takes the method's taxableGroupID, and any
                                                    // other value is kept. A detail group of 0 with a
                                                    // method group of 3 gives a line group of -1 and an
                                                    // item created with group 3.
                                                    if (itemDetail.TaxableGroupID != 0)
                                                        taxableGroupIDDetail = (itemDetail.TaxableGroupID != 0 && itemDetail.TaxableGroupID != -1) ? itemDetail.TaxableGroupID : taxableGroupID;

                                                    // Lines without an ItemID are accepted as text
                                                    // lines. Item ids longer than 25 characters are
                                                    // rejected with their own message.
                                                    if (string.IsNullOrEmpty(itemDetail.ItemID) || (!string.IsNullOrEmpty(itemDetail.ItemID) && itemDetail.ItemID.Length <= 25))
                                                    {
                                                        if (!string.IsNullOrEmpty(itemDetail.ItemID))
                                                        {
                                                            // The item is fetched, or created when
                                                            // createNonExistingItems allows it, using the
                                                            // detail's description, supplier, tax group, the
                                                            // customer's price line and the unit price.
                                                            item = itemHelper.GetOrCreateItem(itemDetail.ItemID, itemDetail.Description, (int)itemDetail.SupplierID, null, taxableGroupIDDetail == 0 || taxableGroupIDDetail == -1 ? taxableGroupID : taxableGroupIDDetail, customer.PriceLineID, itemDetail.UnitPrice, default(int), createNonExistingItems);
                                                        }

                                                        // A text line, one without an ItemID, gets ItemID
                                                        // "=" with zero price and zero quantity. A line
                                                        // whose item was not found or created stops the
                                                        // build.
                                                        if (item != null || string.IsNullOrEmpty(itemDetail.ItemID))
                                                        {
                                                            // Each line takes the request's default warehouse,
                                                            // and only the listed fields are copied from the
                                                            // incoming detail.
                                                            details.Add(new ItemTransactionDetail
                                                            {
                                                                TaxableGroupID = taxableGroupIDDetail,
                                                                ItemID = item != null ? item.ItemID : "=",
                                                                Description = itemDetail.Description,
                                                                UnitPrice = item != null ? itemDetail.UnitPrice : default(double),
                                                                Quantity = item != null ? quantity : default(int),
                                                                StockUnits = itemDetail.StockUnits,
                                                                PackQuantity = itemDetail.PackQuantity,
                                                                WarehouseID = itemTransaction.DefaultWarehouse,
                                                                UnitOfSaleID = itemDetail.UnitOfSaleID,
                                                                DiscountPercent = itemDetail.DiscountPercent,
                                                                DiscountValue = itemDetail.DiscountValue,
                                                            });
                                                        }
                                                        else
                                                        {
                                                            validate += $"{VelvaTo.Core.Localization.Global.ErrorItemNotFound} ItemID: {itemDetail.ItemID}. replaceSKUByItemIDViaPOSIdentity: {replaceSKUByItemIDViaPOSIdentity}. createNonExistingItems: {createNonExistingItems}.{Environment.NewLine}";
                                                            itemFound = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        validate += $"{VelvaTo.Core.Localization.Global.ErrorItemIDCannotHaveMoreThan25Characters} ItemID: {itemDetail.ItemID}. replaceSKUByItemIDViaPOSIdentity: {replaceSKUByItemIDViaPOSIdentity}. createNonExistingItems: {createNonExistingItems}.{Environment.NewLine}";
                                                        itemFound = false;
                                                    }
                                                }
                                                // Replaces the empty list set earlier, even when the
                                                // loop stopped early.
                                                newItemToSend.Details = details;

                                                if (itemFound)
                                                {
                                                    // ActionPrint is not a property of the transaction,
                                                    // so it is added to the JSON object only when the
                                                    // caller passed a value.
                                                    JToken jItemToSend = JToken.FromObject(newItemToSend);
                                                    if (jItemToSend is JObject jObject && actionPrint.HasValue)
                                                        jObject["ActionPrint"] = actionPrint.Value;

                                                    string newItemToSendData = jItemToSend.ToString();

                                                    // When there are tender lines, the JSON text renames
                                                    // the TenderLineItem array to TenderLineItems by
                                                    // plain string replacement.
                                                    if (newItemToSend.TenderLineItem.Count > 0)
                                                        newItemToSendData = newItemToSendData.Replace("\"TenderLineItem\": [", "\"TenderLineItems\": [");

                                                    smartResponse.Data = newItemToSendData;
                                                    smartResponse.Status = System.Net.HttpStatusCode.OK;
                                                }

                                                newItemToSend = null;
                                            }
                                            else
                                            {
                                                validate = validate + VelvaTo.Core.Localization.Global.DocumentNotHaveLines + ". ContractReferenceNumber: " + itemTransaction.ContractReferenceNumber + "." + Environment.NewLine;
                                            }
                                        }
                                        else
                                        {
                                            validate = validate + VelvaTo.Core.Localization.Global.TaxExemptionReason + ". TaxExemptionReasonCode: " + taxExemptionReasonCode + "." + Environment.NewLine;
                                        }
                                    }
                                }
                                else
                                {
                                    validate += $"{VelvaTo.Core.Localization.Global.ErrorCustomerOrSupplierNotFoundOrCreated}. TransType: {customerSupplierDocType}. CustomerEmail: {customer.Email}. CustomerFederalTaxId: {customer.FederalTaxId}. " +
                                        $"SupplierEmail: {supplier.Email}. SupplierFederalTaxId: {supplier.FederalTaxId}. ContractReferenceNumber: {itemTransaction.ContractReferenceNumber}.{Environment.NewLine}";
                                }
                            }
                        }
                    }
                    else
                    {
                        validate = validate + VelvaTo.Core.Localization.Global.ErrorZoneNotFoundFor + " CountryID: " + billToCountryID + "." + Environment.NewLine;
                    }
                }
                else
                {
                    validate = validate + VelvaTo.Core.Localization.Global.ErrorCountryNotFoundForCustomer + ". CountryID: " + customer.CountryID + "." + Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with message, inner message and stack, and returned as a
                // 500 with the message. The finally block below still runs but changes only
                // smartResponse, not this returned object.
                SmartApp.Logger.Error(ex, "Error: " + ex.Message + ". InnerException: " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty) + ". StackTrace: " + ex.StackTrace);
                return new SmartResponse() { Status = System.Net.HttpStatusCode.InternalServerError, Data = ex.Message };
            }
            finally
            {
                // Any non-OK result, whether BadRequest by default or a status copied from the
                // contract check, returns the collected validation text as its data.
                if (smartResponse.Status != System.Net.HttpStatusCode.OK)
                {
                    smartResponse.Data = validate;
                }

                supplierHelper = null;
                itemHelper = null;
                customerHelper = null;
                validate = null;
            }

            return smartResponse;
        }

        /// <summary>
        /// Get document type.
        /// </summary>
        public DocumentTypeEnum TransGetType(string DocumentId)
        {
            // Returns Sales for every document id, so in PostPrepare the party is the customer and
            // the contract check receives Sales.
            return DocumentTypeEnum.Sales;
        }
    }
}
