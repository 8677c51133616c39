using AutoMapper;
using VelvaTo.Core.Models;
using VelvaTo.XD.Views.Component;
using System.Linq.Expressions;
using ColorItem = VelvaTo.Core.Models.ColorItem;
using ItemAttribute = XDPeople.Entities.ItemAttribute;
using ItemName = VelvaTo.Core.Models.ItemName;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using XDE = XDPeople.Entities;

namespace VelvaTo.XD.Controllers
{
    public partial class RepositoriesMappingProfileController
    {
        /// <summary>
        /// Two-letter payment mechanism codes of the ERP's payment types, by mechanism name (the
        /// names the tender helpers use).
        /// </summary>
        private static readonly Dictionary<string, string> _MechanismCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [nameof(XDPeople.Utils.PaymentMechanism.Cash)] = "NU",
            [nameof(XDPeople.Utils.PaymentMechanism.Cheque)] = "CH",
            [nameof(XDPeople.Utils.PaymentMechanism.ChequePost)] = "CH",
            [nameof(XDPeople.Utils.PaymentMechanism.CreditCard)] = "CC",
            [nameof(XDPeople.Utils.PaymentMechanism.Voucher)] = "CO",
            [nameof(XDPeople.Utils.PaymentMechanism.WireTransfer)] = "TB",
            [nameof(XDPeople.Utils.PaymentMechanism.DebitCard)] = "CD",
            [nameof(XDPeople.Utils.PaymentMechanism.TicketMeal)] = "TR"
        };

        /// <summary>
        /// The maps between the API models and the XD entities. The members that call the helpers
        /// read this instance's state when a map runs, so ItemSkipStock, ItemSkipPrice and the
        /// database context set after construction are the ones used.
        /// </summary>
        private void CreateMapping()
        {
            // The lambda runs inside the MapperConfiguration constructor, so every map, including
            // the document maps added at its end, is fixed once Configuration is assigned. Members
            // that no ForMember names are left to AutoMapper's name matching.
            Configuration = new MapperConfiguration(cfg =>
            {
                // Customers and suppliers are both XD entities; a zero ID leaves the key for the
                // provider to assign.
                cfg.CreateMap<XDE.Entity, Party>()
                    .ForMember(d => d.OrganizationName, o => o.MapFrom(s => s.Name))
                    .ForMember(d => d.FederalTaxId, o => o.MapFrom(s => s.FiscalNumber))
                    .ForMember(d => d.Telephone1, o => o.MapFrom(s => s.Phone))
                    .ForMember(d => d.AddressLine1, o => o.MapFrom(s => s.Address))
                    .ForMember(d => d.CountryID, o => o.MapFrom(s => s.Country))
                    .ForMember(d => d.ZoneID, o => o.MapFrom(s => (short)s.RegionId));
                // The reverse party map widens ZoneID from short to int for RegionId, the opposite
                // of the short cast in the forward map.
                cfg.CreateMap<Party, XDE.Entity>()
                    .ForMember(d => d.Name, o => o.MapFrom(s => s.OrganizationName))
                    .ForMember(d => d.FiscalNumber, o => o.MapFrom(s => s.FederalTaxId))
                    .ForMember(d => d.Phone, o => o.MapFrom(s => s.Telephone1))
                    .ForMember(d => d.Address, o => o.MapFrom(s => s.AddressLine1))
                    .ForMember(d => d.Country, o => o.MapFrom(s => s.CountryID))
                    .ForMember(d => d.RegionId, o => o.MapFrom(s => (int)s.ZoneID));
                cfg.CreateMap<XDE.Entity, Customer>().IncludeBase<XDE.Entity, Party>()
                    .ForMember(d => d.CustomerID, o => o.MapFrom(s => ToDouble(s.KeyId)));
                // ToKey turns CustomerID 1042 back into "1042", and IsCustomer is set to true on
                // every entity mapped from a Customer.
                cfg.CreateMap<Customer, XDE.Entity>().IncludeBase<Party, XDE.Entity>()
                    .ForMember(d => d.KeyId, o => o.MapFrom(s => ToKey(s.CustomerID)))
                    .ForMember(d => d.IsCustomer, o => o.MapFrom(s => true));
                // Suppliers follow the same pattern as customers: the string KeyId is parsed into
                // a numeric SupplierID, with 0 when it is not a number.
                cfg.CreateMap<XDE.Entity, Supplier>().IncludeBase<XDE.Entity, Party>()
                    .ForMember(d => d.SupplierID, o => o.MapFrom(s => ToDouble(s.KeyId)));
                // Same as the customer map, with IsSuplier raised instead of IsCustomer.
                cfg.CreateMap<Supplier, XDE.Entity>().IncludeBase<Party, XDE.Entity>()
                    .ForMember(d => d.KeyId, o => o.MapFrom(s => ToKey(s.SupplierID)))
                    .ForMember(d => d.IsSuplier, o => o.MapFrom(s => true));

                cfg.CreateMap<XDE.DocumentCurrencyBE, Currency>()
                    .ForMember(d => d.CurrencyID, o => o.MapFrom(s => s.KeyId));
                cfg.CreateMap<Currency, XDE.DocumentCurrencyBE>()
                    .ForMember(d => d.KeyId, o => o.MapFrom(s => s.CurrencyID));

                cfg.CreateMap<XDE.ItemGroupBE, Family>()
                    .ForMember(d => d.FamilyID, o => o.MapFrom(s => s.Id));
                cfg.CreateMap<Family, XDE.ItemGroupBE>()
                    .ForMember(d => d.Id, o => o.MapFrom(s => s.FamilyID));

                // SalePrices is looked up by the numeric Id while ItemID comes from the string
                // KeyId, so an item entity needs both. Tax1 is narrowed to short for
                // TaxableGroupID. LotList is ignored, so the Item keeps whatever list it was
                // created with.
                cfg.CreateMap<XDE.ItemBE, Item>()
                    .ForMember(d => d.ItemID, o => o.MapFrom(s => s.KeyId))
                    .ForMember(d => d.FamilyID, o => o.MapFrom(s => s.GroupId))
                    .ForMember(d => d.TaxableGroupID, o => o.MapFrom(s => (short)s.Tax1))
                    .ForMember(d => d.SalePrices, o => o.MapFrom(s => MapSalePrice(s.Id)))
                    .ForMember(d => d.Stock, o => o.MapFrom(s => MapItemStock(s)))
                    .ForMember(d => d.Colors, o => o.MapFrom(s => MapItemColors(s)))
                    .ForMember(d => d.LotList, o => o.Ignore());
                // Only the key, group and tax are named on the way back. No reverse member is
                // defined here for sale prices, stock or colors.
                cfg.CreateMap<Item, XDE.ItemBE>()
                    .ForMember(d => d.KeyId, o => o.MapFrom(s => s.ItemID))
                    .ForMember(d => d.GroupId, o => o.MapFrom(s => s.FamilyID))
                    .ForMember(d => d.Tax1, o => o.MapFrom(s => (int)s.TaxableGroupID));

                cfg.CreateMap<XDE.PaymentModeBE, Payment>()
                    .ForMember(d => d.PaymentID, o => o.MapFrom(s => s.Id));
                cfg.CreateMap<Payment, XDE.PaymentModeBE>()
                    .ForMember(d => d.Id, o => o.MapFrom(s => s.PaymentID));

                // The same user entity maps both to Salesman and to SystemUser. SalesmanID is cast
                // to int on the way back, and SystemUser has no reverse map here.
                cfg.CreateMap<XDE.UserBE, Salesman>()
                    .ForMember(d => d.SalesmanID, o => o.MapFrom(s => s.Id));
                cfg.CreateMap<Salesman, XDE.UserBE>()
                    .ForMember(d => d.Id, o => o.MapFrom(s => (int)s.SalesmanID));
                cfg.CreateMap<XDE.UserBE, SystemUser>()
                    .ForMember(d => d.UserID, o => o.MapFrom(s => s.Id));

                // TaxGroupID is a string on the API side, so TaxId 23 becomes "23". The reverse
                // uses Convert.ToInt32, which throws FormatException for non-numeric text and
                // gives 0 for null.
                cfg.CreateMap<XDE.XConfigTaxGroupBE, TaxGroup>()
                    .ForMember(d => d.TaxGroupID, o => o.MapFrom(s => s.TaxId.ToString(CultureInfo.InvariantCulture)));
                cfg.CreateMap<TaxGroup, XDE.XConfigTaxGroupBE>()
                    .ForMember(d => d.TaxId, o => o.MapFrom(s => Convert.ToInt32(s.TaxGroupID, CultureInfo.InvariantCulture)));
                // The same tax entity also maps to TaxableGroup, keyed by the ID as a short. TaxId
                // 4 therefore gives TaxGroupID "4" and TaxableGroupID 4, so the two models share
                // IDs.
                cfg.CreateMap<XDE.XConfigTaxGroupBE, TaxableGroup>()
                    .ForMember(d => d.TaxableGroupID, o => o.MapFrom(s => (short)s.TaxId));
                cfg.CreateMap<TaxableGroup, XDE.XConfigTaxGroupBE>()
                    .ForMember(d => d.TaxId, o => o.MapFrom(s => (int)s.TaxableGroupID));
                // Rates cross between decimal on the entity and double on the model. A rate of 23
                // round-trips exactly; a decimal that a double cannot hold exactly may come back
                // slightly different.
                cfg.CreateMap<XDE.XConfigTaxesBE, TaxTable>()
                    .ForMember(d => d.TaxSequenceID, o => o.MapFrom(s => s.Id))
                    .ForMember(d => d.TaxRate, o => o.MapFrom(s => (double)s.Tax));
                cfg.CreateMap<TaxTable, XDE.XConfigTaxesBE>()
                    .ForMember(d => d.Id, o => o.MapFrom(s => s.TaxSequenceID))
                    .ForMember(d => d.Tax, o => o.MapFrom(s => (decimal)s.TaxRate));

                // The numeric region Id becomes ZoneID and the string KeyId becomes ZoneKey.
                // Party.ZoneID is filled from the same numeric RegionId, so a party matches a Zone
                // by ZoneID, not by key.
                cfg.CreateMap<XDE.XConfigRegionBE, Zone>()
                    .ForMember(d => d.ZoneID, o => o.MapFrom(s => (short)s.Id))
                    .ForMember(d => d.ZoneKey, o => o.MapFrom(s => s.KeyId));
                cfg.CreateMap<Zone, XDE.XConfigRegionBE>()
                    .ForMember(d => d.Id, o => o.MapFrom(s => (int)s.ZoneID))
                    .ForMember(d => d.KeyId, o => o.MapFrom(s => s.ZoneKey));
                cfg.CreateMap<XDE.XConfigCountryBE, Country>()
                    .ForMember(d => d.CountryID, o => o.MapFrom(s => s.KeyId));
                cfg.CreateMap<Country, XDE.XConfigCountryBE>()
                    .ForMember(d => d.KeyId, o => o.MapFrom(s => s.CountryID));

                // Warehouses are mapped only from the entity to the model.
                cfg.CreateMap<XDE.WarehouseBE, Warehouse>()
                    .ForMember(d => d.WarehouseID, o => o.MapFrom(s => s.Id));

                // Units use the same int-to-string conversion as tax groups: Id 3 becomes "3", and
                // a non-numeric ID throws when mapped back.
                cfg.CreateMap<XDE.ItemUnitBE, UnitOfMeasure>()
                    .ForMember(d => d.UnitOfMeasureID, o => o.MapFrom(s => s.Id.ToString(CultureInfo.InvariantCulture)));
                cfg.CreateMap<UnitOfMeasure, XDE.ItemUnitBE>()
                    .ForMember(d => d.Id, o => o.MapFrom(s => Convert.ToInt32(s.UnitOfMeasureID, CultureInfo.InvariantCulture)));

                // Colors and sizes are both read from item attribute values. Id 12 with Value
                // "Red" gives ColorID 12, ColorKey "12" and Description "Red", and sizes take the
                // same shape. Neither has a reverse map here.
                cfg.CreateMap<XDE.ItemAttributeValue, Color>()
                    .ForMember(d => d.ColorID, o => o.MapFrom(s => (short)s.Id))
                    .ForMember(d => d.ColorKey, o => o.MapFrom(s => s.Id.ToString(CultureInfo.InvariantCulture)))
                    .ForMember(d => d.Description, o => o.MapFrom(s => s.Value));
                cfg.CreateMap<XDE.ItemAttributeValue, Size>()
                    .ForMember(d => d.SizeID, o => o.MapFrom(s => (short)s.Id))
                    .ForMember(d => d.SizeKey, o => o.MapFrom(s => s.Id.ToString(CultureInfo.InvariantCulture)))
                    .ForMember(d => d.Description, o => o.MapFrom(s => s.Value));

                // This call must stay inside the lambda, because the document maps have to join
                // this expression before the configuration is built.
                CreateDocumentMaps(cfg);
            });
        }

        /// <summary>
        /// Documents: API transactions to XD sales, purchase and stock documents and back. The
        /// controller sets type, series entity and party afterwards; taxes and lots are resolved
        /// there too.
        /// </summary>
        private void CreateDocumentMaps(IMapperConfigurationExpression cfg)
        {
            // City is filled from LocalityName and back. Other address members, such as
            // PostalCode, are left to name matching.
            cfg.CreateMap<PartyAddress, XDE.Address>()
                .ForMember(d => d.Line1, o => o.MapFrom(s => s.AddressLine1))
                .ForMember(d => d.Line2, o => o.MapFrom(s => s.AddressLine2))
                .ForMember(d => d.City, o => o.MapFrom(s => s.LocalityName))
                .ForMember(d => d.Country, o => o.MapFrom(s => s.CountryID));
            cfg.CreateMap<XDE.Address, PartyAddress>()
                .ForMember(d => d.AddressLine1, o => o.MapFrom(s => s.Line1))
                .ForMember(d => d.AddressLine2, o => o.MapFrom(s => s.Line2))
                .ForMember(d => d.LocalityName, o => o.MapFrom(s => s.City))
                .ForMember(d => d.CountryID, o => o.MapFrom(s => s.Country));

            // TaxGroupId is parsed with Convert.ToInt32, so a tax line with a non-numeric group
            // throws during document mapping. Every amount converts from double to decimal.
            cfg.CreateMap<Core.Models.TaxValue, XDE.TaxValue>()
                .ForMember(d => d.Id, o => o.MapFrom(s => Convert.ToInt32(s.TaxGroupId, CultureInfo.InvariantCulture)))
                .ForMember(d => d.Tax, o => o.MapFrom(s => (decimal)s.TaxRate))
                .ForMember(d => d.TaxAmount, o => o.MapFrom(s => (decimal)s.TotalAmount))
                .ForMember(d => d.TaxTotalAmount, o => o.MapFrom(s => (decimal)s.TotalTaxAmount))
                .ForMember(d => d.TaxIncidenceAmount, o => o.MapFrom(s => (decimal)s.TotalIncidenceAmount));
            // Id 23 becomes TaxGroupId "23", and the decimal amounts become doubles.
            cfg.CreateMap<XDE.TaxValue, Core.Models.TaxValue>()
                .ForMember(d => d.TaxGroupId, o => o.MapFrom(s => s.Id.ToString(CultureInfo.InvariantCulture)))
                .ForMember(d => d.TaxRate, o => o.MapFrom(s => (double)s.Tax))
                .ForMember(d => d.TotalAmount, o => o.MapFrom(s => (double)s.TaxAmount))
                .ForMember(d => d.TotalTaxAmount, o => o.MapFrom(s => (double)s.TaxTotalAmount))
                .ForMember(d => d.TotalIncidenceAmount, o => o.MapFrom(s => (double)s.TaxIncidenceAmount));

            // A line's tax is the first of its taxes, else its taxable group; without either the
            // controller takes the item's tax.
            cfg.CreateMap<ItemTransactionDetail, XDE.SalesDocumentDetail>()
                .ForMember(d => d.ItemKeyId, o => o.MapFrom(s => s.ItemID))
                .ForMember(d => d.Quantity, o => o.MapFrom(s => (decimal)s.Quantity))
                .ForMember(d => d.Price, o => o.MapFrom(s => new XDE.DetailPrice { NetPrice = (decimal)s.UnitPrice, TaxIncludedPrice = (decimal)s.TaxIncludedPrice }))
                .ForMember(d => d.Discount, o => o.MapFrom(s => MapDiscountPercentage(s.DiscountPercent, 0, 0, 0)))
                .ForMember(d => d.TaxValue, o => o.MapFrom((s, d, m, context) => s.Taxes != null && s.Taxes.Count > 0
                    ? context.Mapper.Map<XDE.TaxValue>(s.Taxes[0])
                    : s.TaxableGroupID > 0 ? new XDE.TaxValue { Id = s.TaxableGroupID } : null))
                .ForMember(d => d.OriginWarehouse, o => o.MapFrom(s => s.WarehouseID))
                .ForMember(d => d.Item, o => o.Ignore())
                .ForMember(d => d.Batches, o => o.Ignore());
            // The forward map keeps only the first tax, so Taxes here holds at most the line's
            // single TaxValue, mapped through the tax map above. A TaxValue with Id 4 and Tax 23
            // gives TaxableGroupID 4, TaxRate 23 and a one-entry list. Without a TaxValue, both
            // numbers are 0 and the list is empty rather than null. DiscountPercent is 0 when
            // there is no Discount object, and Batches are reduced to one Lot by MapLot.
            cfg.CreateMap<XDE.SalesDocumentDetail, ItemTransactionDetail>()
                .ForMember(d => d.ItemID, o => o.MapFrom(s => s.ItemKeyId))
                .ForMember(d => d.Quantity, o => o.MapFrom(s => (double)s.Quantity))
                .ForMember(d => d.UnitPrice, o => o.MapFrom(s => (double)s.Price.NetPrice))
                .ForMember(d => d.TaxIncludedPrice, o => o.MapFrom(s => (double)s.Price.TaxIncludedPrice))
                .ForMember(d => d.TaxRate, o => o.MapFrom(s => s.TaxValue == null ? 0 : (double)s.TaxValue.Tax))
                .ForMember(d => d.Taxes, o => o.MapFrom(s => s.TaxValue == null ? new List<XDE.TaxValue>() : new List<XDE.TaxValue> { s.TaxValue }))
                .ForMember(d => d.TaxableGroupID, o => o.MapFrom(s => s.TaxValue == null ? (short)0 : (short)s.TaxValue.Id))
                .ForMember(d => d.DiscountPercent, o => o.MapFrom(s => s.Discount == null ? 0 : (double)s.Discount.TotalPercentage))
                .ForMember(d => d.WarehouseID, o => o.MapFrom(s => s.OriginWarehouse))
                .ForMember(d => d.Lot, o => o.MapFrom(s => MapLot(s.Batches)));

            // Every transaction-to-document map shares this base map through IncludeBase.
            // TransSerial goes through ToInt, so "2" gives Series 2, while "A" or null gives 0.
            // TaxRegion starts as an empty region; ItemTransaction overrides it and stock
            // transactions keep it. A null Details list is replaced by an empty one.
            cfg.CreateMap<TransactionBase, XDE.ItemTransactionDocument>()
                .ForMember(d => d.Number, o => o.MapFrom(s => (int)s.TransDocNumber))
                .ForMember(d => d.Series, o => o.MapFrom(s => ToInt(s.TransSerial)))
                .ForMember(d => d.EntityId, o => o.MapFrom(s => s.PartyID))
                .ForMember(d => d.TaxRegion, o => o.MapFrom(s => new XDE.XConfigRegionBE()))
                .ForMember(d => d.Details, o => o.MapFrom(s => s.Details ?? new List<ItemTransactionDetail>()));
            cfg.CreateMap<ItemTransaction, XDE.ItemTransactionDocument>()
                .IncludeBase<TransactionBase, XDE.ItemTransactionDocument>()
                .ForMember(d => d.DueDate, o => o.MapFrom(s => s.DeferredPaymentDate))
                .ForMember(d => d.EntityName, o => o.MapFrom(s => s.PartyOrganizationName))
                .ForMember(d => d.Account, o => o.MapFrom(s => new XDE.DocumentAccount { Name = s.PartyOrganizationName }))
                .ForMember(d => d.ExtraDocReference, o => o.MapFrom(s => s.ContractReferenceNumber))
                .ForMember(d => d.ATDocCodeId, o => o.MapFrom(s => s.ATDocCodeId))
                .ForMember(d => d.Address, o => o.MapFrom(s => s.PartyAddressLine1 == null && s.PartyAddressLine2 == null && s.PartyPostalCode == null ? null
                    : new XDE.Address { Line1 = s.PartyAddressLine1, Line2 = s.PartyAddressLine2, PostalCode = s.PartyPostalCode, Country = s.PartyCountryID }))
                .ForMember(d => d.LoadPlace, o => o.MapFrom((s, d, m, context) => s.LoadPlaceAddress != null ? context.Mapper.Map<XDE.Address>(s.LoadPlaceAddress)
                    : new XDE.Address { Line1 = s.LoadPlaceAddressLine1, Line2 = s.LoadPlaceAddressLine2, PostalCode = s.LoadPlacePostalCode }))
                .ForMember(d => d.UnloadPlace, o => o.MapFrom((s, d, m, context) => s.UnloadPlaceAddress != null ? context.Mapper.Map<XDE.Address>(s.UnloadPlaceAddress)
                    : new XDE.Address { Line1 = s.UnloadPlaceAddressLine1, Line2 = s.UnloadPlaceAddressLine2, PostalCode = s.UnloadPlacePostalCode, Country = s.UnloadPlaceCountryID }))
                .ForMember(d => d.TaxRegion, o => o.MapFrom(s => new XDE.XConfigRegionBE { Id = ToInt(s.TaxRegionId) }))
                .ForMember(d => d.SalesManId, o => o.MapFrom(s => (int)(s.Salesman != null ? s.Salesman.SalesmanID : s.SalesmanID)))
                .ForMember(d => d.Currency, o => o.MapFrom(s => new XDE.DocumentCurrencyBE { KeyId = s.BaseCurrency != null ? s.BaseCurrency.CurrencyID : s.CurrencyID }))
                .ForMember(d => d.PaymentType, o => o.MapFrom(s => FindPaymentType(s.Tender != null && s.Tender.TenderID != 0 ? s.Tender.TenderID : s.TenderID, s.Tender)))
                .ForMember(d => d.HasTaxIncludedPrices, o => o.MapFrom(s => s.TransactionTaxIncluded))
                .ForMember(d => d.Taxes, o => o.MapFrom((s, d) => AggregateDetailsTaxes(s, d).ToList()));
            // Only sales documents get AddFreightDetail. It runs after every member, including
            // Details, has been mapped, and it receives the context so it can map further objects.
            // Purchase and stock documents built from an ItemTransaction get the same members
            // without it.
            cfg.CreateMap<ItemTransaction, XDE.SalesDocument>()
                .IncludeBase<ItemTransaction, XDE.ItemTransactionDocument>()
                .AfterMap((s, d, context) => AddFreightDetail(s, d, context));
            cfg.CreateMap<ItemTransaction, XDE.PurchaseDocument>().IncludeBase<ItemTransaction, XDE.ItemTransactionDocument>();
            cfg.CreateMap<ItemTransaction, XDE.StockDocument>().IncludeBase<ItemTransaction, XDE.ItemTransactionDocument>();
            // Stock transactions include only the TransactionBase members. Party name, addresses,
            // currency, payment type and taxes are not filled from them, and TaxRegion stays the
            // empty region from the base map.
            cfg.CreateMap<StockTransaction, XDE.SalesDocument>().IncludeBase<TransactionBase, XDE.ItemTransactionDocument>();
            cfg.CreateMap<StockTransaction, XDE.PurchaseDocument>().IncludeBase<TransactionBase, XDE.ItemTransactionDocument>();
            cfg.CreateMap<StockTransaction, XDE.StockDocument>().IncludeBase<TransactionBase, XDE.ItemTransactionDocument>();

            // TransDocument is the document type's KeyId, or null when TypeEntity is not set.
            // Series 2 becomes "2".
            cfg.CreateMap<XDE.ItemTransactionDocument, TransactionBase>()
                .ForMember(d => d.TransDocument, o => o.MapFrom(s => s.TypeEntity != null ? s.TypeEntity.KeyId : null))
                .ForMember(d => d.TransSerial, o => o.MapFrom(s => s.Series.ToString(CultureInfo.InvariantCulture)))
                .ForMember(d => d.TransDocNumber, o => o.MapFrom(s => s.Number))
                .ForMember(d => d.PartyID, o => o.MapFrom(s => s.EntityId))
                .ForMember(d => d.CreateDate, o => o.MapFrom(s => s.CreateDate))
                .ForMember(d => d.Details, o => o.MapFrom(s => s.Details));
            // The flat party address fields are all null when the document has no Address.
            // TaxRegionId is the region Id as text, so 5 gives "5". InvoiceDate and the base
            // CreateDate both come from the document's CreateDate. The Tender's kind is rebuilt by
            // turning the payment type's code back into a mechanism name with MechanismName, then
            // passing it to MapPaymentMechanism.
            cfg.CreateMap<XDE.ItemTransactionDocument, ItemTransaction>()
                .IncludeBase<XDE.ItemTransactionDocument, TransactionBase>()
                .ForMember(d => d.ATDocCodeId, o => o.MapFrom(s => s.ATDocCodeId))
                .ForMember(d => d.InvoiceDate, o => o.MapFrom(s => s.CreateDate))
                .ForMember(d => d.DeferredPaymentDate, o => o.MapFrom(s => s.DueDate))
                .ForMember(d => d.ContractReferenceNumber, o => o.MapFrom(s => s.ExtraDocReference))
                .ForMember(d => d.PartyOrganizationName, o => o.MapFrom(s => s.EntityName))
                .ForMember(d => d.PartyAddressLine1, o => o.MapFrom(s => s.Address != null ? s.Address.Line1 : null))
                .ForMember(d => d.PartyAddressLine2, o => o.MapFrom(s => s.Address != null ? s.Address.Line2 : null))
                .ForMember(d => d.PartyPostalCode, o => o.MapFrom(s => s.Address != null ? s.Address.PostalCode : null))
                .ForMember(d => d.PartyCountryID, o => o.MapFrom(s => s.Address != null ? s.Address.Country : null))
                .ForMember(d => d.LoadPlaceAddress, o => o.MapFrom(s => s.LoadPlace))
                .ForMember(d => d.UnloadPlaceAddress, o => o.MapFrom(s => s.UnloadPlace))
                .ForMember(d => d.TaxRegionId, o => o.MapFrom(s => s.TaxRegion != null ? s.TaxRegion.Id.ToString(CultureInfo.InvariantCulture) : null))
                .ForMember(d => d.SalesmanID, o => o.MapFrom(s => s.SalesManId))
                .ForMember(d => d.Salesman, o => o.MapFrom(s => s.SalesMan))
                .ForMember(d => d.CurrencyID, o => o.MapFrom(s => s.Currency != null ? s.Currency.KeyId : null))
                .ForMember(d => d.BaseCurrency, o => o.MapFrom(s => s.Currency))
                .ForMember(d => d.TenderID, o => o.MapFrom(s => s.PaymentType != null ? s.PaymentType.Id : 0))
                .ForMember(d => d.Tender, o => o.MapFrom(s => s.PaymentType == null ? null : new Tender
                {
                    TenderID = s.PaymentType.Id,
                    TenderKind = MapPaymentMechanism(MechanismName(s.PaymentType.PaymentMechanism))
                }))
                .ForMember(d => d.TransactionTaxIncluded, o => o.MapFrom(s => s.HasTaxIncludedPrices))
                .ForMember(d => d.TotalAmount, o => o.MapFrom(s => (double)s.TotalAmount))
                .ForMember(d => d.ExtraFieldList, o => o.MapFrom(s => MapExtraFieldList(s.CustomValues)));
            // Each concrete document type gets its own map that inherits every member of the
            // ItemTransactionDocument map. A sales, purchase or stock document therefore converts
            // with the same members.
            cfg.CreateMap<XDE.SalesDocument, ItemTransaction>().IncludeBase<XDE.ItemTransactionDocument, ItemTransaction>();
            cfg.CreateMap<XDE.PurchaseDocument, ItemTransaction>().IncludeBase<XDE.ItemTransactionDocument, ItemTransaction>();
            cfg.CreateMap<XDE.StockDocument, ItemTransaction>().IncludeBase<XDE.ItemTransactionDocument, ItemTransaction>();
            // In the StockTransaction direction, only the TransactionBase members are inherited,
            // and the three concrete document maps build on this one.
            cfg.CreateMap<XDE.ItemTransactionDocument, StockTransaction>().IncludeBase<XDE.ItemTransactionDocument, TransactionBase>();
            cfg.CreateMap<XDE.SalesDocument, StockTransaction>().IncludeBase<XDE.ItemTransactionDocument, StockTransaction>();
            cfg.CreateMap<XDE.PurchaseDocument, StockTransaction>().IncludeBase<XDE.ItemTransactionDocument, StockTransaction>();
            cfg.CreateMap<XDE.StockDocument, StockTransaction>().IncludeBase<XDE.ItemTransactionDocument, StockTransaction>();
        }

        /// <summary>
        /// The payment type named by the tender: by ID, else by the mechanism of its kind; null
        /// leaves the document's default to the controller.
        /// </summary>
        private static XDE.XConfigPaymentTypeBE FindPaymentType(int tenderID, Tender tender)
        {
            // The shared global list is read at every call. A non-zero tender ID missing from it
            // still yields a payment type carrying only that Id. For example, tender 3 found gives
            // that entry, tender 9 not found gives a new type with Id 9, and tender 0 with a null
            // tender gives null.
            var paymentTypes = XDPeople.Utils.GlobalVars.GlobalListPaymentType;
            if (tenderID != 0)
                return paymentTypes.Find(p => p.Id == tenderID) ?? new XDE.XConfigPaymentTypeBE { Id = tenderID };
            if (tender == null)
                return null;
            // MapTenderKind must give a name that is a key of _MechanismCodes, or the indexer
            // throws KeyNotFoundException. The first payment type with that code is taken, and
            // null comes back when none has it.
            string code = _MechanismCodes[MapTenderKind(tender.TenderKind)];
            return paymentTypes.Find(p => string.Equals(p.PaymentMechanism, code, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The mechanism name of a two-letter code; unknown codes are given back as they are.
        /// </summary>
        private static string MechanismName(string code)
        {
            // A code shared by two mechanisms, as Cheque and ChequePost share one, resolves to
            // whichever entry the dictionary enumerates first. A default pair has a null Key, so
            // the ?? hands back the code itself.
            return _MechanismCodes.FirstOrDefault(c => string.Equals(c.Value, code, StringComparison.OrdinalIgnoreCase)).Key ?? code;
        }

        /// <summary>
        /// The parse uses the invariant culture, and NumberStyles.Float allows a sign, a decimal
        /// point and an exponent but no thousands separator. "1042" gives 1042 and "1.5e3" gives
        /// 1500, while "1,042", null or empty text give 0.
        /// </summary>
        private static double ToDouble(string key)
        {
            return double.TryParse(key, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0;
        }

        private static string ToKey(double id)
        {
            return id == 0 ? null : id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The parse is an invariant integer parse: "12" and " -12 " are accepted, while "12.0",
        /// letters, null or empty text give 0.
        /// </summary>
        private static int ToInt(string value)
        {
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) ? number : 0;
        }
    }
}
