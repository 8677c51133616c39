// Stands in for the XD ERP's SDK: the document business layer (calculate, validate, save, void)
// and the tax authority's transport document service.
using System;
using System.Collections.Generic;
using System.Linq;
using XDPeople.Data;
using XDPeople.Data.Document;
using XDPeople.Entities;
using XDPeople.Utils;

namespace XDPeople.Business
{
    public class DocumentValidationException : Exception
    {
        public DocumentValidationException(string message) : base(message) { }
    }

    public class SalesDocumentDetailManager
    {
        internal SalesDocumentDetailManager(SalesDocumentManager owner) => Owner = owner;

        internal SalesDocumentManager Owner { get; }

        /// <summary>Net, tax and gross amounts of one line; the line's tax value receives them too.</summary>
        internal void Calculate(SalesDocumentDetail detail)
        {
            decimal rate = detail.TaxValue?.Tax ?? 0M;
            decimal netUnit = detail.IsTaxIncluded ? detail.UnitPrice / (1 + rate / 100M) : detail.UnitPrice;
            decimal discount = detail.Discount?.TotalPercentage ?? 0M;
            detail.TotalNetAmount = Math.Round(detail.Quantity * netUnit * (1 - discount / 100M), 2);
            decimal tax = Math.Round(detail.TotalNetAmount * rate / 100M, 2);
            detail.TotalAmount = detail.TotalNetAmount + tax;
            if (detail.TaxValue != null)
            {
                detail.TaxValue.TaxIncidenceAmount = detail.TotalNetAmount;
                detail.TaxValue.TaxAmount = tax;
                detail.TaxValue.TaxTotalAmount = detail.TotalAmount;
            }
        }

        /// <summary>Adds after a line the eco tax line of its item (ItemBE.EcoTaxItemId), once.</summary>
        private void HandleEcotaxes(SalesDocumentDetail detail, bool calculate)
        {
            var details = Owner.CurrentDocument?.Details;
            var ecoItem = detail?.Item == null || detail.Item.EcoTaxItemId == 0 ? null : GlobalVars.GlobalListItemBE.FirstOrDefault(i => i.Id == detail.Item.EcoTaxItemId);
            if (details == null || ecoItem == null || details.Any(d => d.ParentGuid == detail.Guid)) return;
            // The eco tax item's own tax, else the parent line's.
            var tax = GlobalVars.GlobalListTaxes.FirstOrDefault(t => t.Id == ecoItem.Tax1);
            var taxValue = tax == null ? detail.TaxValue : new TaxValue { Id = tax.Id, Tax = tax.Tax, TaxCode = tax.TaxCode, TaxType = tax.TaxType, Description = tax.Description, DocumentDescription = tax.DocumentDescription, ExemptionKeyId = tax.ExemptionKeyId };
            var line = new SalesDocumentDetail
            {
                Guid = Guid.NewGuid(),
                ParentGuid = detail.Guid,
                Item = ecoItem,
                ItemKeyId = ecoItem.KeyId,
                Description = ecoItem.Description,
                Quantity = detail.Quantity,
                IsTaxIncluded = detail.IsTaxIncluded,
                Price = new DetailPrice { NetPrice = ecoItem.NetPrice1, TaxIncludedPrice = ecoItem.RetailPrice1 },
                UnitPrice = detail.IsTaxIncluded ? ecoItem.RetailPrice1 : ecoItem.NetPrice1,
                TaxValue = taxValue == null ? null : new TaxValue { Id = taxValue.Id, Tax = taxValue.Tax, TaxCode = taxValue.TaxCode, TaxType = taxValue.TaxType, Description = taxValue.Description, DocumentDescription = taxValue.DocumentDescription, ExemptionKeyId = taxValue.ExemptionKeyId, SecondaryId = taxValue.SecondaryId, SecondaryTax = taxValue.SecondaryTax },
                OriginWarehouse = detail.OriginWarehouse
            };
            details.Insert(details.IndexOf(detail) + 1, line);
            if (calculate) Calculate(line);
        }
    }

    public class SalesDocumentManager
    {
        private readonly EDocumentType _documentType;

        public SalesDocumentManager(DbUniversal db, EDocumentType documentType)
        {
            _documentType = documentType;
            DetailManager = new SalesDocumentDetailManager(this);
        }

        public ItemTransactionDocument CurrentDocument { get; set; }

        public SalesDocumentDetailManager DetailManager { get; }

        /// <summary>Works out the lines' and the document's totals and its taxes per tax code.</summary>
        public void Calculate()
        {
            var document = Current();
            var details = document.Details ?? new List<SalesDocumentDetail>();
            details.ForEach(DetailManager.Calculate);
            document.Taxes = details.Where(d => d.TaxValue != null)
                .GroupBy(d => d.TaxValue.Id)
                .Select(g => new TaxValue
                {
                    Id = g.Key,
                    TaxCode = g.First().TaxValue.TaxCode,
                    TaxType = g.First().TaxValue.TaxType,
                    Tax = g.First().TaxValue.Tax,
                    Description = g.First().TaxValue.Description,
                    DocumentDescription = g.First().TaxValue.DocumentDescription,
                    ExemptionKeyId = g.First().TaxValue.ExemptionKeyId,
                    TaxIncidenceAmount = g.Sum(d => d.TaxValue.TaxIncidenceAmount),
                    TaxAmount = g.Sum(d => d.TaxValue.TaxAmount),
                    TaxTotalAmount = g.Sum(d => d.TaxValue.TaxTotalAmount)
                }).ToList();
            document.TotalNetAmount = details.Sum(d => d.TotalNetAmount);
            document.TotalAmount = details.Sum(d => d.TotalAmount);
            document.TotalTaxAmount = document.TotalAmount - document.TotalNetAmount;
        }

        /// <summary>Throws DocumentValidationException for a document the ERP would not save.</summary>
        public void Validate()
        {
            var document = Current();
            var errors = new List<string>();
            if (document.Type == 0) errors.Add("Tipo de documento em falta.");
            if (document.Details == null || document.Details.Count == 0) errors.Add("O documento não tem linhas.");
            else if (document.Details.Any(d => d.Quantity < 0)) errors.Add("Existem linhas com quantidade negativa.");
            if (_documentType != EDocumentType.StockDocument && string.IsNullOrEmpty(document.Entity?.KeyId) && string.IsNullOrEmpty(document.EntityId))
                errors.Add("Entidade em falta.");
            if (_documentType != EDocumentType.StockDocument && document.Currency == null) errors.Add("Moeda em falta.");
            if (document.IsVoid) errors.Add("O documento está anulado.");
            if (errors.Count > 0)
                throw new DocumentValidationException(string.Join(" ", errors));
        }

        /// <summary>Keeps the document; a new one gets the next number of its type and series.</summary>
        public bool Save()
        {
            var document = Current();
            if (string.IsNullOrEmpty(document.EntityId)) document.EntityId = document.Entity?.KeyId;
            if (string.IsNullOrEmpty(document.EntityName)) document.EntityName = document.Entity?.Name;
            return DocumentStore.Write(document);
        }

        /// <summary>Voids the saved document (it stays, marked void).</summary>
        public void Void()
        {
            var document = Current();
            if (document.IsNew) throw new DocumentValidationException("Só um documento gravado pode ser anulado.");
            document.IsVoid = true;
            DocumentStore.Write(document);
        }

        private ItemTransactionDocument Current() => CurrentDocument ?? throw new InvalidOperationException("No current document.");
    }

    /// <summary>Communicates a transport document to the tax authority.</summary>
    public class TransportationWebService
    {
        private readonly ItemTransactionDocument _document;
        private readonly ATWebService _service = new ATWebService();

        public TransportationWebService(ItemTransactionDocument document) => _document = document;

        public string[] ValidaEnvio() => _service.Submit(_document);
    }
}
