/*
 * Helper methods for the AutoMapper profile that convert between the XDPeople entity types and the
 * core models. They cover lot references, per-line sale prices, warehouse stock, payment
 * mechanisms, aggregated taxes, a freight detail line, compound discounts, custom field answers,
 * country keys, and item colors and sizes. The price, stock, freight and country helpers read the
 * database through a new provider built over the shared `_DbContext` on each call. `ItemSkipPrice`
 * and `ItemSkipStock` make the price and stock helpers return empty lists without reading the
 * database. Colors and sizes are recognised in every helper by matching attribute names against
 * `Vars.ColorKeywords` and `Vars.SizeKeywords`.
 */
using AutoMapper;
using Newtonsoft.Json;
using VelvaTo.Core.Extensions;
using VelvaTo.Core.TypeExtensions;
using VelvaTo.XD.Global;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Http;
using BarcodeBE = VelvaTo.Core.Models.BodySchemas.BarcodeBE;
using Color = XDPeople.Entities.Color;
using CompanyBE = XDPeople.Entities.CompanyBE;
using Country = XDPeople.Entities.Country;
using Customer = XDPeople.Entities.Customer;
using Device = XDPeople.Entities.Device;
using FamilyBE = XDPeople.Entities.FamilyBE;
using Item = XDPeople.Entities.Item;
using ItemBE = XDPeople.Entities.ItemBE;
using ItemBEReduced = XDPeople.Entities.ItemBEReduced;
using ServiceResult = VelvaTo.Core.Models.BodySchemas.ServiceResult;
using User = XDPeople.Entities.User;
using Warehouse = VelvaTo.Core.Models.Warehouse;
using WarehouseBE = XDPeople.Entities.WarehouseBE;

namespace VelvaTo.XD.Controllers
{
    /// <summary>
    /// Mapping process done by AutoMapper, defining how each Syvalor SmartPos class is mapped to the XD.People class
    /// </summary>
    public partial class RepositoriesMappingProfileController
    {
        /// <summary>
        /// Data context
        /// </summary>
        private readonly XDPeople.Data.DbUniversal _DbContext;

        /// <summary>
        /// Item type configured in XD.People for shipment costs items (e.g. TransportCosts/Freight)
        /// </summary>
        private const int _FreightItemType = 10;

        /// <summary>
        /// When set, item stocks are not mapped
        /// </summary>
        public bool ItemSkipStock { get; set; }

        /// <summary>
        /// When set, item prices are not mapped
        /// </summary>
        public bool ItemSkipPrice { get; set; }

        #region ===> Lot References

        /// <summary>
        /// Mapping of lot references
        /// </summary>
        /// <param name="batches">Lot references batch information</param>
        /// <returns>Information mapped</returns>
        private static Core.Models.BodySchemas.LotReference MapLot(IList<XDPeople.Entities.ItemBatch> batches)
        {
            // Takes the first batch whose `KeyId` is not blank and ignores the rest; a null list
            // or null entries in it are tolerated through the null-conditional operators.
            var entry = batches?.FirstOrDefault(entry => !string.IsNullOrWhiteSpace(entry?.KeyId));

            // When no batch has a usable key, the result is null rather than an empty lot, so
            // callers get no lot reference at all.
            if (entry == null)
            {
                return null;
            }

            // `DateTime.MinValue` is treated as "no expiration". For example, a batch with key
            // "L1" and an expiration of `MinValue` maps to `LotID` "L1" with a null
            // `ExpirationDate`.
            return new Core.Models.BodySchemas.LotReference
            {
                LotID = entry.KeyId,
                ExpirationDate = entry.ExpirationDate > DateTime.MinValue ?
                    entry.ExpirationDate :
                    null
            };
        }

        #endregion

        #region ===> Sales Prices

        /// <summary>
        /// Mapping of item prices
        /// </summary>
        /// <param name="itemId">Item Id</param>
        /// <returns>Information mapped</returns>
        private List<Core.Models.SalePrice> MapSalePrice(int itemId)
        {
            // Returns an empty list rather than null, so callers can enumerate the result without
            // a null check.
            if (ItemSkipPrice)
            {
                return [];
            }

            var listSalePrices = new List<Core.Models.SalePrice>();
            // Reloads the full item by id. An unknown id gives an empty list, not an error.
            ItemBE matchingItem = new XDPeople.Data.ItemProvider(_DbContext)
                .Get(itemId);
            if (matchingItem == null)
            {
                return listSalePrices;
            }

            // This value is nullable. Only an explicit false turns on the zero-price fallback
            // further down; true or null leaves zero prices as they are.
            var attributesEnabled = matchingItem?.AttributeInfo?.AttributePriceInfo?.HasPrices;

            var type = matchingItem.GetType();
            // Collects the properties named `NetPrice` plus a numeric suffix, sorted by that
            // number, so the order is NetPrice1, NetPrice2, NetPrice10 rather than alphabetical. A
            // plain `NetPrice` property is excluded because its empty suffix fails `int.TryParse`.
            // The order matters because the fallback copies from the first row in the list.
            var netPrices = type.GetProperties()
                .Where(p => p.Name.StartsWith("NetPrice") && int.TryParse(p.Name.Replace("NetPrice", ""), out int priceIndex))
                .OrderBy(p => int.Parse(p.Name.Replace("NetPrice", "")))
                .ToList();
            // The color attribute is the first attribute whose name appears in `ColorKeywords`,
            // ignoring case; each of its values becomes a separate price row.
            List<XDPeople.Entities.ItemAttributeValue> colors = matchingItem
               ?.AttributeInfo
               ?.Attributes
               ?.FirstOrDefault(attr => Vars.ColorKeywords.Contains(attr.Name, StringComparer.OrdinalIgnoreCase))
               ?.Values
               ?.ToList();
            // Sizes are found the same way as colors, using `SizeKeywords`.
            List<XDPeople.Entities.ItemAttributeValue> sizes = matchingItem
                ?.AttributeInfo
                ?.Attributes
                ?.FirstOrDefault(attr => Vars.SizeKeywords.Contains(attr.Name, StringComparer.OrdinalIgnoreCase))
                ?.Values
                ?.ToList();

            // For each price line, this produces colors × sizes rows, or one row per color, or one
            // row per size, or a single row when neither attribute exists. For example, 3 price
            // lines with 2 colors and 4 sizes give 24 rows.
            foreach (var priceProperty in netPrices)
            {
                // The same numeric index pairs `NetPriceN` with `RetailPriceN`; if the retail
                // property is missing, the null-conditional read yields null.
                var priceIndex = int.Parse(priceProperty.Name.Replace("NetPrice", ""));
                if (colors != null && colors.Count > 0 && sizes != null && sizes.Count > 0)
                {
                    foreach (var color in colors)
                    {
                        foreach (var size in sizes)
                        {
                            var netPriceProp = type.GetProperty($"{priceProperty.Name}");
                            var retailPriceProp = type.GetProperty($"RetailPrice{priceIndex}");

                            // Both values are read from the item itself, not per color or size, so
                            // every combination within one price line carries the same prices.
                            var colorNetPrice = netPriceProp?.GetValue(matchingItem);
                            var colorRetailPrice = retailPriceProp?.GetValue(matchingItem);

                            // A row is emitted only when at least one of the two values is
                            // non-null; a missing value becomes 0.
                            if (colorNetPrice != null || colorRetailPrice != null)
                            {
                                var colorPrice = new Core.Models.SalePrice
                                {
                                    ItemID = matchingItem.KeyId,
                                    PriceLineID = priceIndex,
                                    ColorID = (short)color.Id,
                                    SizeID = (short)size.Id,
                                    UnitPrice = colorNetPrice != null
                                        ? Convert.ToDouble(colorNetPrice)
                                        : 0,
                                    TaxIncludedPrice = colorRetailPrice != null
                                        ? Convert.ToDouble(colorRetailPrice)
                                        : 0
                                };

                                if (attributesEnabled == false && colorPrice.UnitPrice == 0)
                                {
                                    colorPrice.UnitPrice = listSalePrices.FirstOrDefault()?.UnitPrice ?? 0;
                                }
                                if (attributesEnabled == false && colorPrice.TaxIncludedPrice == 0)
                                {
                                    colorPrice.TaxIncludedPrice = listSalePrices.FirstOrDefault()?.TaxIncludedPrice ?? 0;
                                }
                                listSalePrices.Add(colorPrice);
                            }
                        }
                    }
                }
                else if (colors != null && colors.Count > 0)
                {
                    // Colors only: `SizeID` is left at its default value.
                    foreach (var color in colors)
                    {
                        var netPriceProp = type.GetProperty($"{priceProperty.Name}");
                        var retailPriceProp = type.GetProperty($"RetailPrice{priceIndex}");

                        var colorNetPrice = netPriceProp?.GetValue(matchingItem);
                        var colorRetailPrice = retailPriceProp?.GetValue(matchingItem);

                        if (colorNetPrice != null || colorRetailPrice != null)
                        {
                            var colorPrice = new Core.Models.SalePrice
                            {
                                ItemID = matchingItem.KeyId,
                                PriceLineID = priceIndex,
                                ColorID = (short)color.Id,
                                UnitPrice = colorNetPrice != null
                                    ? Convert.ToDouble(colorNetPrice)
                                    : 0,
                                TaxIncludedPrice = colorRetailPrice != null
                                    ? Convert.ToDouble(colorRetailPrice)
                                    : 0
                            };

                            if (attributesEnabled == false && colorPrice.UnitPrice == 0)
                            {
                                colorPrice.UnitPrice = listSalePrices.FirstOrDefault()?.UnitPrice ?? 0;
                            }
                            if (attributesEnabled == false && colorPrice.TaxIncludedPrice == 0)
                            {
                                colorPrice.TaxIncludedPrice = listSalePrices.FirstOrDefault()?.TaxIncludedPrice ?? 0;
                            }
                            listSalePrices.Add(colorPrice);
                        }
                    }
                }
                else if (sizes != null && sizes.Count > 0)
                {
                    // Sizes only: `ColorID` is left at its default value.
                    foreach (var size in sizes)
                    {
                        var netPriceProp = type.GetProperty($"{priceProperty.Name}");
                        var retailPriceProp = type.GetProperty($"RetailPrice{priceIndex}");

                        var sizeNetPrice = netPriceProp?.GetValue(matchingItem);
                        var sizeRetailPrice = retailPriceProp?.GetValue(matchingItem);

                        if (sizeNetPrice != null || sizeRetailPrice != null)
                        {
                            var sizePrice = new Core.Models.SalePrice
                            {
                                ItemID = matchingItem.KeyId,
                                PriceLineID = priceIndex,
                                SizeID = (short)size.Id,
                                UnitPrice = sizeNetPrice != null
                                    ? Convert.ToDouble(sizeNetPrice)
                                    : 0,
                                TaxIncludedPrice = sizeRetailPrice != null
                                    ? Convert.ToDouble(sizeRetailPrice)
                                    : 0
                            };

                            if (attributesEnabled == false && sizePrice.UnitPrice == 0)
                            {
                                sizePrice.UnitPrice = listSalePrices.FirstOrDefault()?.UnitPrice ?? 0;
                            }
                            if (attributesEnabled == false && sizePrice.TaxIncludedPrice == 0)
                            {
                                sizePrice.TaxIncludedPrice = listSalePrices.FirstOrDefault()?.TaxIncludedPrice ?? 0;
                            }
                            listSalePrices.Add(sizePrice);
                        }
                    }
                }
                else
                {
                    // No color or size attribute: one row per price line, with neither attribute
                    // id set.
                    var netPriceProp = type.GetProperty($"{priceProperty.Name}");
                    var retailPriceProp = type.GetProperty($"RetailPrice{priceIndex}");

                    var netPrice = netPriceProp?.GetValue(matchingItem);
                    var retailPrice = retailPriceProp?.GetValue(matchingItem);

                    if (netPrice != null || retailPrice != null)
                    {
                        var price = new Core.Models.SalePrice
                        {
                            ItemID = matchingItem.KeyId,
                            PriceLineID = priceIndex,
                            UnitPrice = netPrice != null
                                ? Convert.ToDouble(netPrice)
                                : 0,
                            TaxIncludedPrice = retailPrice != null
                                ? Convert.ToDouble(retailPrice)
                                : 0
                        };

                        if (attributesEnabled == false && price.UnitPrice == 0)
                        {
                            price.UnitPrice = listSalePrices.FirstOrDefault()?.UnitPrice ?? 0;
                        }
                        if (attributesEnabled == false && price.TaxIncludedPrice == 0)
                        {
                            price.TaxIncludedPrice = listSalePrices.FirstOrDefault()?.TaxIncludedPrice ?? 0;
                        }
                        listSalePrices.Add(price);
                    }
                }
            }

            // Rows come out in price-line order, and within each line color-major and then by
            // size.
            return listSalePrices;
        }

        #endregion

        #region ===> ItemStock

        /// <summary>
        /// Mapping of item stocks
        /// </summary>
        /// <param name="item">Item information</param>
        /// <returns>Information mapped</returns>
        private List<Core.Models.ItemStock> MapItemStock(ItemBE item)
        {
            // Returns an empty list rather than null when stock mapping is switched off.
            if (ItemSkipStock)
            {
                return [];
            }

            var listItemStock = new List<Core.Models.ItemStock>();
            // Each stock record for the item becomes its own entry, so quantities are not summed
            // across warehouses or attribute combinations.
            new XDPeople.Data.ItemStockProvider(_DbContext)
                .GetAllForItem(item.KeyId)
                .ToList()
                .ForEach(stock =>
                {
                    // The attribute name is lowercased and then looked up with the keyword list's
                    // own comparison. A match therefore depends on how the keywords are stored,
                    // unlike the other lookups in this class, which pass `OrdinalIgnoreCase`.
                    var colorId = stock.Attributes?
                        .FirstOrDefault(fod => Vars.ColorKeywords.Contains(fod.AttributeName.ToLower()))
                        ?.ItemAttributeValueId;
                    var sizeId = stock.Attributes?
                        .FirstOrDefault(fod => Vars.SizeKeywords.Contains(fod.AttributeName.ToLower()))
                        ?.ItemAttributeValueId;

                    var itemStock = new Core.Models.ItemStock
                    {
                        ItemID = item.KeyId,
                        WarehouseID = stock.WarehouseId,
                        AvailableQty = stock.AvailableQuantity,
                        PhysicalQty = stock.AvailableQuantity,
                        LastReceivedDate = stock.LastEntrance,
                        LastOutgoingDate = stock.LastExit
                    };
                    // `ColorID` and `SizeID` are set only when a matching attribute value exists;
                    // otherwise they keep their default values.
                    if (colorId.HasValue)
                    {
                        itemStock.ColorID = colorId.Value;
                    }
                    if (sizeId.HasValue)
                    {
                        itemStock.SizeID = sizeId.Value;
                    }
                    listItemStock.Add(itemStock);
                });

            return listItemStock;
        }

        #endregion

        #region ===> Payment mechanism

        /// <summary>
        /// Mapping of tender kind
        /// </summary>
        /// <param name="mechanism">Mechanism string</param>
        /// <returns>Information mapped</returns>
        private static Core.Models.TenderKind MapPaymentMechanism(string mechanism)
        {
            // This `Enum.TryParse` overload is case-sensitive and accepts both member names and
            // numeric strings. Null or unparsable input falls through to Cash below.
            if (Enum.TryParse(mechanism, out XDPeople.Utils.PaymentMechanism result))
            {
                // Both cheque variants collapse to `Cheque`. Any other parsed member, including a
                // numeric string that names no member, maps to Cash.
                return result switch
                {
                    XDPeople.Utils.PaymentMechanism.Cash => Core.Models.TenderKind.Cash,
                    XDPeople.Utils.PaymentMechanism.Cheque => Core.Models.TenderKind.Cheque,
                    XDPeople.Utils.PaymentMechanism.ChequePost => Core.Models.TenderKind.Cheque,
                    XDPeople.Utils.PaymentMechanism.CreditCard => Core.Models.TenderKind.CreditCard,
                    XDPeople.Utils.PaymentMechanism.Voucher => Core.Models.TenderKind.GiftCard,
                    XDPeople.Utils.PaymentMechanism.WireTransfer => Core.Models.TenderKind.Transfer,
                    XDPeople.Utils.PaymentMechanism.DebitCard => Core.Models.TenderKind.Debit,
                    XDPeople.Utils.PaymentMechanism.TicketMeal => Core.Models.TenderKind.Meal,
                    _ => Core.Models.TenderKind.Cash
                };
            }
            return Core.Models.TenderKind.Cash;
        }

        /// <summary>
        /// Mapping of tender kind
        /// </summary>
        /// <param name="tenderKind">Tender kind string</param>
        /// <returns>Information mapped</returns>
        private static string MapTenderKind(Core.Models.TenderKind tenderKind)
        {
            // This is the reverse direction and returns the enum member name. `Cheque` becomes
            // "ChequePost", so "Cheque" read in by `MapPaymentMechanism` comes back out as
            // "ChequePost". Unlisted kinds become "Cash".
            return tenderKind switch
            {
                Core.Models.TenderKind.Cash => XDPeople.Utils.PaymentMechanism.Cash.ToString(),
                Core.Models.TenderKind.GiftCard => XDPeople.Utils.PaymentMechanism.Voucher.ToString(),
                Core.Models.TenderKind.Cheque => XDPeople.Utils.PaymentMechanism.ChequePost.ToString(),
                Core.Models.TenderKind.Transfer => XDPeople.Utils.PaymentMechanism.WireTransfer.ToString(),
                Core.Models.TenderKind.Debit => XDPeople.Utils.PaymentMechanism.DebitCard.ToString(),
                Core.Models.TenderKind.Meal => XDPeople.Utils.PaymentMechanism.TicketMeal.ToString(),
                Core.Models.TenderKind.CreditCard => XDPeople.Utils.PaymentMechanism.CreditCard.ToString(),
                _ => XDPeople.Utils.PaymentMechanism.Cash.ToString()
            };
        }

        #endregion

        #region ===> Taxes

        /// <summary>
        /// Mapping of taxes
        /// </summary>
        /// <param name="transaction">Transaction information</param>
        /// <param name="document">Document information</param>
        /// <returns>Information mapped</returns>
        private IEnumerable<XDPeople.Entities.TaxValue> AggregateDetailsTaxes(Core.Models.ItemTransaction transaction, XDPeople.Entities.ItemTransactionDocument document)
        {
            // Taxes from all details are merged into one bucket per key, and the bucket holds the
            // document-level totals.
            var documentTaxes = new Dictionary<string, XDPeople.Entities.TaxValue>();
            // A null transaction, or null or empty details, yields an empty sequence.
            if (transaction is not null)
            {
                // Check if details/taxes are present
                if (transaction.Details != null && transaction.Details.Any())
                {
                    // Iterate through details
                    foreach (var detail in transaction.Details)
                    {
                        if (detail is not null)
                        {
                            if (detail.Taxes != null && detail.Taxes.Any())
                            {
                                foreach (var entryTax in detail.Taxes)
                                {
                                    // The key is `TaxCode`, falling back to `TaxGroupId`, then to
                                    // an empty string; taxes with neither value all share one
                                    // bucket.
                                    var key = entryTax.TaxCode ?? entryTax.TaxGroupId ?? string.Empty;

                                    // On a repeated key, the three amounts are summed and `Id` is
                                    // overwritten with the latest group id, while `TaxCode` and
                                    // `Tax` keep the first entry's values. For example, two
                                    // details with code "X" and total amounts 5 and 3 give one
                                    // entry of 8. `Convert.ToInt32` turns a null group id into 0
                                    // and throws `FormatException` on non-numeric text.
                                    if (documentTaxes.ContainsKey(key))
                                    {
                                        documentTaxes[key].Id = Convert.ToInt32(entryTax.TaxGroupId);
                                        documentTaxes[key].TaxAmount += Convert.ToDecimal(entryTax.TotalAmount);
                                        documentTaxes[key].TaxTotalAmount += Convert.ToDecimal(entryTax.TotalTaxAmount);
                                        documentTaxes[key].TaxIncidenceAmount += Convert.ToDecimal(entryTax.TotalIncidenceAmount);
                                    }
                                    else
                                    {
                                        // The first occurrence of a key seeds the entry with that
                                        // tax's rate and amounts.
                                        documentTaxes.Add(key, new XDPeople.Entities.TaxValue
                                        {
                                            Id = Convert.ToInt32(entryTax.TaxGroupId),
                                            TaxCode = entryTax.TaxCode,
                                            Tax = Convert.ToDecimal(entryTax.TaxRate),
                                            TaxAmount = Convert.ToDecimal(entryTax.TotalAmount),
                                            TaxTotalAmount = Convert.ToDecimal(entryTax.TotalTaxAmount),
                                            TaxIncidenceAmount = Convert.ToDecimal(entryTax.TotalIncidenceAmount)
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The result holds one `TaxValue` per distinct key.
            return documentTaxes.Values;
        }

        /// <summary>
        /// Mapping of freight information
        /// </summary>
        /// <param name="transaction">Transaction information</param>
        /// <param name="document">Document information</param>
        /// <param name="context">Mapping context</param>
        private void AddFreightDetail(Core.Models.ItemTransaction transaction, XDPeople.Entities.SalesDocument document, ResolutionContext context)
        {
            // No freight, or a freight total of zero or less, leaves the document unchanged.
            if (transaction is null || transaction.TotalFreightAmountWithTax <= 0)
            {
                return;
            }

            // From here, each failed check throws `InvalidOperationException` before anything is
            // added. The checks run in order: an item id is given, the item exists, it has the
            // freight item type, and it is not discontinued.
            if (string.IsNullOrWhiteSpace(transaction.TotalFreightAmountWithTaxItemID))
            {
                throw new InvalidOperationException($"TotalFreightAmountWithTaxItemID is required when TotalFreightAmountWithTax is set ({transaction.TotalFreightAmountWithTax}).");
            }

            var freightItem = new XDPeople.Data.ItemProvider(_DbContext).Get(transaction.TotalFreightAmountWithTaxItemID);
            if (freightItem is null)
            {
                throw new InvalidOperationException($"Freight item {transaction.TotalFreightAmountWithTaxItemID} not found.");
            }
            if (freightItem.ItemType != _FreightItemType)
            {
                throw new InvalidOperationException($"Freight item {freightItem.KeyId} must be a shipment costs item (ItemType {_FreightItemType}), it is ItemType {freightItem.ItemType}.");
            }
            if (freightItem.Discontinued)
            {
                throw new InvalidOperationException($"Freight item {freightItem.KeyId} is discontinued.");
            }

            // The rate is the item's own rate when positive, otherwise the global rate for its
            // `Tax1` code, otherwise 0.
            var taxRate = GetItemTaxRate(freightItem);
            var totalWithTax = transaction.TotalFreightAmountWithTax;
            // A positive `TotalFreightAmount` is used as the net price as given; otherwise the net
            // price is derived from the total with tax and rounded to 2 decimals. For example,
            // 12.30 at 23% gives 12.30 / 1.23 = 10.00; at a rate of 0, the net price equals the
            // total.
            var unitPrice = transaction.TotalFreightAmount > 0
                ? transaction.TotalFreightAmount
                : Math.Round(totalWithTax / (1 + ((double)taxRate / 100)), 2);

            // The freight line is built as a core detail and converted with `context.Mapper`, so
            // it goes through the same detail mapping as ordinary lines. The quantity of 1 makes
            // the unit prices equal the line totals.
            var detail = context.Mapper.Map<XDPeople.Entities.SalesDocumentDetail>(new Core.Models.ItemTransactionDetail
            {
                ItemID = freightItem.KeyId,
                Description = freightItem.Description,
                Quantity = 1,
                UnitPrice = unitPrice,
                TaxIncludedPrice = totalWithTax,
                Taxes = new System.Collections.Generic.List<Core.Models.TaxValue>
                {
                    new()
                    {
                        // The tax group is the item's `Tax1` id as text, the same id
                        // `GetItemTaxRate` uses for its fallback lookup.
                        TaxGroupId = freightItem.Tax1.ToString(),
                        TaxRate = (double)taxRate
                    }
                }
            });
            // `Item` is assigned after mapping, so the detail carries the loaded freight entity
            // whatever the mapper put there.
            detail.Item = freightItem;

            // Creates the detail list if it is null; the freight line is appended after any
            // existing details.
            document.Details ??= [];
            document.Details.Add(detail);
        }

        /// <summary>
        /// Resolve the tax rate used for a fixed price item (the item's own rate, falling back to the
        /// global taxes definition for its tax code).
        /// </summary>
        private static decimal GetItemTaxRate(XDPeople.Entities.ItemBE item)
        {
            // A zero or negative item rate falls back to the global tax entry whose `Id` equals
            // `Tax1`; if there is no such entry, the rate is 0.
            return item.TaxRate > 0
                ? item.TaxRate
                : (XDPeople.Utils.GlobalVars.GlobalListTaxes.FirstOrDefault(fod => fod.Id == item.Tax1)?.Tax ?? 0);
        }

        #endregion

        #region ===> Discounts

        /// <summary>
        /// Mapping of discount information
        /// </summary>
        /// <param name="totalPercent">Total percent discount amount</param>
        /// <param name="percent1">Percent 1 discount amount</param>
        /// <param name="percent2">Percent 2 discount amount</param>
        /// <param name="percent3">Percent 3 discount amount</param>
        /// <returns>Information mapped</returns>
        private static XDPeople.Entities.CommonStructures.DiscountPercentage MapDiscountPercentage(double totalPercent,
            double percent1, double percent2, double percent3)
        {
            // When no partial percentages are given, the total is stored as `Percentage1`, so a
            // single discount survives. For example, a total of 12 gives `Percentage1` = 12 and
            // `TotalPercentage` = 12.
            if (percent1 == 0 && percent2 == 0 && percent3 == 0)
            {
                percent1 = totalPercent;
            }
            else
            {
                // Calculate total discount percentage
                totalPercent = (1 - ((1 - (percent1 / 100)) * (1 - (percent2 / 100)) * (1 - (percent3 / 100)))) * 100;
            }

            // Casting a double to decimal throws `OverflowException` for NaN, infinity or values
            // outside the decimal range.
            return new XDPeople.Entities.CommonStructures.DiscountPercentage
            {
                TotalPercentage = (decimal)totalPercent,
                Percentage1 = (decimal)percent1,
                Percentage2 = (decimal)percent2,
                Percentage3 = (decimal)percent3
            };
        }

        #endregion

        #region ===> Custom Values

        /// <summary>
        /// Convert a dictionary of custom values to a list of ExtraFieldList objects
        /// </summary>
        /// <param name="customValues">Dictionary containing custom field configurations</param>
        /// <returns>List of ExtraFieldList objects</returns>
        private static List<Core.Models.ExtraFieldList> MapExtraFieldList(Dictionary<string, object> customValues)
        {
            // A null dictionary yields an empty list.
            var extraFieldList = new List<Core.Models.ExtraFieldList>();
            if (customValues == null)
            {
                return extraFieldList;
            }

            foreach (var customValue in customValues)
            {
                var key = customValue.Key;
                var value = customValue.Value;

                // The dictionary key becomes `ExtraFieldID`, and exactly one answer property is
                // filled per entry, chosen by the value's runtime type.
                var extraField = new Core.Models.ExtraFieldList
                {
                    ExtraFieldID = key
                };

                if (value is DateTime dateTime)
                {
                    extraField.DateAnswer = dateTime;
                }
                else if (value is bool boolean)
                {
                    extraField.BooleanAnswer = boolean;
                }
                else if (value is int || value is long || value is short)
                {
                    // `int`, `long` and `short` go to `NumberAnswer`; a `long` outside the `int`
                    // range makes `Convert.ToInt32` throw `OverflowException`.
                    extraField.NumberAnswer = Convert.ToInt32(value);
                }
                else if (value is string || value is decimal || value is double || value is float)
                {
                    // Fractional numbers are stored as invariant-culture text, so 3.5 becomes
                    // "3.5" whatever the current culture; strings pass through unchanged.
                    extraField.TextAnswer = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                else
                {
                    // Null values and any other type, such as `byte` or `Guid`, produce no entry
                    // at all.
                    continue; // Skip unsupported data types
                }

                extraFieldList.Add(extraField);
            }

            return extraFieldList;
        }

        #endregion
        
        #region ===> DocumentSeries
        
        /// <summary>
        /// Lookup of the country key
        /// </summary>
        /// <param name="countryId">Country identification</param>
        /// <returns>Country key, or null when not found</returns>
        private string? GetCountryKey(int countryId)
        {
            
            // Looks the country up by numeric id through a new provider; an unknown id yields
            // null.
            var matchingCountry = new XDPeople.Data.TaxCountryProvider(_DbContext).Get(countryId);
            return matchingCountry?.KeyId;
        }

        #endregion

        #region ===> Item Characteristics

        /// <summary>
        /// Maps item colors from XD.People to Syvalor VelvaTo format
        /// </summary>
        /// <param name="item">XD.People ItemBE object</param>
        /// <returns>List of mapped item colors</returns>
        private List<Core.Models.ItemColor> MapItemColors(ItemBE item)
        {
            var colors = new List<Core.Models.ItemColor>();

            // A null item or an item with no attributes yields an empty list.
            if (item?.AttributeInfo?.Attributes == null)
                return colors;

            // Find the attribute that corresponds to colors
            var colorAttribute = item.AttributeInfo.Attributes
                .FirstOrDefault(attr => Vars.ColorKeywords.Contains(attr.Name, StringComparer.OrdinalIgnoreCase));

            // No attribute name matching a color keyword (ignoring case), or an attribute without
            // values, yields an empty list.
            if (colorAttribute?.Values == null)
                return colors;

            foreach (var colorValue in colorAttribute.Values)
            {
                // Null values are skipped instead of producing empty colors.
                if (colorValue == null) continue;

                // The value id serves as both the numeric id and the key text: id 7 gives
                // `ColorID` 7 and `ColorKey` "7". `Order` becomes `SequenceNumber`, and the nested
                // `Color` repeats the id, key and name.
                var itemColor = new Core.Models.ItemColor
                {
                    ColorID = (short)colorValue.Id,
                    ColorKey = colorValue.Id.ToString(),
                    ColorName = colorValue.Value,
                    SequenceNumber = (short)colorValue.Order,
                    Color = new Core.Models.Color
                    {
                        ColorID = (short)colorValue.Id,
                        ColorKey = colorValue.Id.ToString(),
                        Description = colorValue.Value
                    }
                };

                colors.Add(itemColor);
            }

            return colors;
        }

        /// <summary>
        /// Maps item sizes from XD.People to Syvalor VelvaTo format
        /// </summary>
        /// <param name="item">XD.People ItemBE object</param>
        /// <returns>List of mapped item sizes</returns>
        private List<Core.Models.ItemSize> MapItemSizes(ItemBE item)
        {
            var sizes = new List<Core.Models.ItemSize>();

            // A null item or an item with no attributes yields an empty list.
            if (item?.AttributeInfo?.Attributes == null)
                return sizes;

            // Find the attribute that corresponds to sizes
            var sizeAttribute = item.AttributeInfo.Attributes
                .FirstOrDefault(attr => Vars.SizeKeywords.Contains(attr.Name, StringComparer.OrdinalIgnoreCase));

            // No attribute name matching a size keyword (ignoring case), or an attribute without
            // values, yields an empty list.
            if (sizeAttribute?.Values == null)
                return sizes;

            foreach (var sizeValue in sizeAttribute.Values)
            {
                // Null values are skipped instead of producing empty sizes.
                if (sizeValue == null) continue;

                // Built the same way as a color: id 3 gives `SizeID` 3 and `SizeKey` "3", `Order`
                // becomes `SequenceNumber`, and the nested `Size` repeats the id, key and name.
                var itemSize = new Core.Models.ItemSize
                {
                    SizeID = (short)sizeValue.Id,
                    SizeKey = sizeValue.Id.ToString(),
                    SizeName = sizeValue.Value,
                    SequenceNumber = (short)sizeValue.Order,
                    Size = new Core.Models.Size
                    {
                        SizeID = (short)sizeValue.Id,
                        SizeKey = sizeValue.Id.ToString(),
                        Description = sizeValue.Value
                    }
                };

                sizes.Add(itemSize);
            }

            return sizes;
        }

        #endregion

        /// <summary>
        /// Class logger
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
