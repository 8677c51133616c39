// Stands in for the XD ERP's SDK: sales, purchase and stock documents with their lines and links.
using System;
using System.Collections.Generic;
using System.Linq;

namespace XDPeople.Entities
{
    public enum EDocumentType { SalesDocument = 1, PurchaseDocument = 2, StockDocument = 3 }

    public enum DocumentRelationType { Transform = 1 }

    public class DocumentIdentifier
    {
        public DocumentIdentifier(int documentType, int series, int number)
        {
            DocumentType = documentType;
            Series = series;
            Number = number;
        }

        public int DocumentType { get; }
        public int Series { get; }
        public int Number { get; }

        public override string ToString() => $"{DocumentType} {Series}/{Number}";
    }

    public class Address
    {
        public Guid Id { get; set; }
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string StateOrProvince { get; set; }
        public string Country { get; set; }
        public string Coordinates { get; set; }
    }

    public class DocumentAccount
    {
        public string Name { get; set; }
    }

    public class DocumentReferenceBE
    {
        public Guid OriginDocumentGuid { get; set; }
        public Guid OriginBodyGuid { get; set; }
        public DocumentIdentifier OriginDocIdentifier { get; set; }
        public decimal OriginalQuantity { get; set; }
        public decimal Quantity { get; set; }
        public Guid DestinationDocumentGuid { get; set; }
        public Guid DestinationBodyGuid { get; set; }
        public DocumentRelationType RelationType { get; set; }
    }

    public class DetailPrice
    {
        public decimal NetPrice { get; set; }
        public decimal TaxIncludedPrice { get; set; }
    }

    public class SalesDocumentDetail
    {
        public Guid Guid { get; set; }
        /// <summary>Line this one was generated from (e.g. an eco tax line); Guid.Empty otherwise.</summary>
        public Guid ParentGuid { get; set; }
        public string ItemKeyId { get; set; }
        public ItemBE Item { get; set; }
        public string Description { get; set; }
        public decimal Quantity { get; set; }
        public DetailPrice Price { get; set; } = new DetailPrice();
        public bool IsTaxIncluded { get; set; }
        public decimal UnitPrice { get; set; }
        public CommonStructures.DiscountPercentage Discount { get; set; } = new CommonStructures.DiscountPercentage();
        public TaxValue TaxValue { get; set; }
        public int OriginWarehouse { get; set; }
        public decimal TotalNetAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public List<DocumentReferenceBE> DetailReferences { get; set; }
        public List<ItemBatch> Batches { get; set; }

        internal SalesDocumentDetail Copy() => (SalesDocumentDetail)MemberwiseClone();
    }

    /// <summary>Header and lines shared by sales, purchase and stock documents.</summary>
    public abstract class ItemTransactionDocument
    {
        public Guid Guid { get; set; }
        public bool IsNew { get; set; } = true;
        public bool IsVoid { get; set; }
        public int Type { get; set; }
        public XConfigDocumentTypeBE TypeEntity { get; set; }
        public int Series { get; set; }
        public XConfigDocumentSeriesBE SeriesEntity { get; set; }
        public int Number { get; set; }
        public string ExtraDocReference { get; set; }
        public string ATDocCodeId { get; set; }

        public DateTime CreateDate { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime LoadPlaceDate { get; set; }
        public DateTime UnloadPlaceDate { get; set; }

        public Entity Entity { get; set; } = new Entity();
        public string EntityId { get; set; }
        public string EntityName { get; set; }
        public DocumentAccount Account { get; set; } = new DocumentAccount();
        public Address Address { get; set; }
        public Address LoadPlace { get; set; }
        public Address UnloadPlace { get; set; }
        public XConfigRegionBE TaxRegion { get; set; }
        public UserBE SalesMan { get; set; }
        public int SalesManId { get; set; }

        public XConfigPaymentTypeBE PaymentType { get; set; }
        public PaymentModeBE PaymentMode { get; set; }
        public DocumentCurrencyBE Currency { get; set; }
        public bool HasTaxIncludedPrices { get; set; }

        public List<SalesDocumentDetail> Details { get; set; } = new List<SalesDocumentDetail>();
        public List<DocumentReferenceBE> DocumentReferences { get; set; } = new List<DocumentReferenceBE>();
        /// <summary>Taxes summed per tax code by the calculation.</summary>
        public List<TaxValue> Taxes { get; set; } = new List<TaxValue>();
        public decimal TotalNetAmount { get; set; }
        public decimal TotalTaxAmount { get; set; }
        public decimal TotalAmount { get; set; }

        /// <summary>The document's extra (user-defined) fields.</summary>
        public Dictionary<string, object> CustomValues { get; set; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string field]
        {
            get => CustomValues.TryGetValue(field, out var value) ? value : null;
            set => CustomValues[field] = value;
        }

        /// <summary>A copy as read back from the database: the lines' lots are not loaded.</summary>
        internal ItemTransactionDocument Copy()
        {
            var copy = (ItemTransactionDocument)MemberwiseClone();
            copy.Details = Details?.Select(d => { var c = d.Copy(); c.Batches = null; return c; }).ToList();
            copy.DocumentReferences = DocumentReferences?.ToList();
            copy.Taxes = Taxes?.ToList();
            copy.CustomValues = new Dictionary<string, object>(CustomValues ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
            return copy;
        }
    }

    public class SalesDocument : ItemTransactionDocument { }

    public class PurchaseDocument : ItemTransactionDocument { }

    public class StockDocument : ItemTransactionDocument { }
}
