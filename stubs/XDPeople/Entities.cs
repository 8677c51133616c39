// Stands in for the XD ERP's SDK: its business entities (parties, items, taxes, configuration records).
using System;
using System.Collections.Generic;

namespace XDPeople.Entities
{
    /// <summary>
    /// A record whose table carries the date it was last created or changed (DtAlt); the providers
    /// set it when they save one.
    /// </summary>
    internal interface IChangeDated
    {
        DateTime DtAlt { get; set; }
    }

    /// <summary>A customer and/or supplier record.</summary>
    public class Entity
    {
        public string KeyId { get; set; }
        public Guid Guid { get; set; }
        public bool IsCustomer { get; set; }
        public bool IsSuplier { get; set; }
        public string Name { get; set; }
        public string FiscalNumber { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string AddressLine2 { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public int RegionId { get; set; }
        public DateTime DtAlt { get; set; }
    }

    public class ItemBE : IChangeDated
    {
        public int Id { get; set; }
        public string KeyId { get; set; }
        public string Description { get; set; }
        public int GroupId { get; set; }
        public int ItemType { get; set; }
        public bool Discontinued { get; set; }
        public int Tax1 { get; set; }
        public decimal TaxRate { get; set; }
        public int BatchTypeId { get; set; }
        /// <summary>Id of the eco tax item charged with this one (0: none).</summary>
        public int EcoTaxItemId { get; set; }
        public decimal NetPrice1 { get; set; }
        public decimal NetPrice2 { get; set; }
        public decimal NetPrice3 { get; set; }
        public decimal RetailPrice1 { get; set; }
        public decimal RetailPrice2 { get; set; }
        public decimal RetailPrice3 { get; set; }
        public ItemAttributeInfo AttributeInfo { get; set; } = new ItemAttributeInfo();
        public DateTime DtAlt { get; set; }
    }

    public class ItemAttributeInfo
    {
        public ItemAttributePriceInfo AttributePriceInfo { get; set; } = new ItemAttributePriceInfo();
        public List<ItemAttribute> Attributes { get; set; } = new List<ItemAttribute>();
    }

    public class ItemAttributePriceInfo
    {
        public bool HasPrices { get; set; }
    }

    public class ItemAttribute
    {
        public string Name { get; set; }
        public List<ItemAttributeValue> Values { get; set; } = new List<ItemAttributeValue>();
    }

    public class ItemAttributeValue
    {
        public int Id { get; set; }
        public string Value { get; set; }
        public int Order { get; set; }
    }

    /// <summary>Stock of an item in one warehouse (per attribute combination).</summary>
    public class ItemStockBE
    {
        public string ItemKeyId { get; set; }
        public int WarehouseId { get; set; }
        public double AvailableQuantity { get; set; }
        public DateTime LastEntrance { get; set; }
        public DateTime LastExit { get; set; }
        public List<ItemStockAttribute> Attributes { get; set; } = new List<ItemStockAttribute>();
    }

    public class ItemStockAttribute
    {
        public string AttributeName { get; set; }
        public short ItemAttributeValueId { get; set; }
    }

    /// <summary>A lot (batch) of an item.</summary>
    public class ItemBatch
    {
        public Guid Guid { get; set; }
        public string KeyId { get; set; }
        public string ItemKeyId { get; set; }
        public string AttributeCode { get; set; }
        public int BatchTypeId { get; set; }
        public DateTime SystemEntryDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public DateTime? ProductionDate { get; set; }
        public decimal Quantity { get; set; }
        public int WarehouseId { get; set; }
        public bool IsNew { get; set; }

        public ItemBatch Copy() => (ItemBatch)MemberwiseClone();
    }

    public static class CommonStructures
    {
        public class DiscountPercentage
        {
            public decimal TotalPercentage { get; set; }
            public decimal Percentage1 { get; set; }
            public decimal Percentage2 { get; set; }
            public decimal Percentage3 { get; set; }
        }
    }

    public class TaxValue
    {
        public int Id { get; set; }
        public string TaxCode { get; set; }
        public int TaxType { get; set; }
        public decimal Tax { get; set; }
        public string Description { get; set; }
        public string DocumentDescription { get; set; }
        public string ExemptionKeyId { get; set; }
        public int SecondaryId { get; set; }
        public decimal SecondaryTax { get; set; }
        public decimal TaxIncidenceAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal TaxTotalAmount { get; set; }
    }

    public class DocumentCurrencyBE : IChangeDated
    {
        public int Id { get; set; }
        public string KeyId { get; set; }
        public string Description { get; set; }
        public string Symbol { get; set; }
        public DateTime DtAlt { get; set; }
    }

    public class ItemGroupBE : IChangeDated
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public DateTime DtAlt { get; set; }
    }

    public class ItemUnitBE
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }

    public class PaymentModeBE
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public int IncrementDays { get; set; }
    }

    /// <summary>Payment type (cash, card, ...); PaymentMechanism holds the two-letter code.</summary>
    public class XConfigPaymentTypeBE
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string PaymentMechanism { get; set; }
        public int CurrencyId { get; set; }
    }

    /// <summary>An employee / application user (also a salesman).</summary>
    public class UserBE
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public bool IsAdmin { get; set; }
        public bool Inactive { get; set; }
    }

    public class XConfigTaxGroupBE
    {
        public int TaxId { get; set; }
        public string Description { get; set; }
    }

    /// <summary>A tax code; RegionId 0 applies to every region.</summary>
    public class XConfigTaxesBE
    {
        public int Id { get; set; }
        public string TaxCode { get; set; }
        public int TaxType { get; set; }
        public decimal Tax { get; set; }
        public string Description { get; set; }
        public string DocumentDescription { get; set; }
        public string ExemptionKeyId { get; set; }
        public int RegionId { get; set; }
        public int SecondaryTaxId { get; set; }
    }

    public class XConfigRegionBE
    {
        public int Id { get; set; }
        public string KeyId { get; set; }
        public string Description { get; set; }
    }

    public class XConfigCountryBE : IChangeDated
    {
        public int Id { get; set; }
        public string KeyId { get; set; }
        public string Description { get; set; }
        public DateTime DtAlt { get; set; }
    }

    public class XConfigDocumentTypeBE
    {
        public int Id { get; set; }
        public string KeyId { get; set; }
        public string Description { get; set; }
        /// <summary>An <see cref="EDocumentType"/> value.</summary>
        public int DocumentType { get; set; }
        /// <summary>Number of printed copies.</summary>
        public int Instances { get; set; } = 1;
    }

    public class XConfigDocumentSeriesBE
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }

    /// <summary>Company-wide configuration.</summary>
    public class XConfigBE
    {
        public int RegionId { get; set; }
    }

    public class WarehouseBE : IChangeDated
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public DateTime DtAlt { get; set; }
    }

    public class EmailSettings
    {
        public string Method { get; set; }
    }

    public class BusinessAccount
    {
        public enum BusinessType { CashierAccount }

        public int Id { get; set; }
        public string Description { get; set; }
        public BusinessType Type { get; set; }
        public bool Offline { get; set; }
        /// <summary>When set, operations on the account ask for it.</summary>
        public string Password { get; set; }
    }

    public class CashierAccountSession
    {
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public int CashierAccountId { get; set; }
        public int SalesmanId { get; set; }
        public bool IsSessionOwner { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }

    // Other entity names the host code refers to; it uses none of their members.
    public class Color { }
    public class CompanyBE { }
    public class Country { }
    public class Customer { }
    public class Device { }
    public class FamilyBE { }
    public class Item { }
    public class ItemBEReduced { }
    public class User { }
}
