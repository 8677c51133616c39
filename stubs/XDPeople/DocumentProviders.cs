// Stands in for the XD ERP's SDK: the document store and the document-related providers.
using System;
using System.Collections.Generic;
using System.Linq;
using XDPeople.Entities;
using XDPeople.Utils;
using XDPeople.Utils.Printing;

namespace XDPeople.Data.Document
{
    /// <summary>Saved documents, kept as written; reads return copies without the lines' lots.</summary>
    internal static class DocumentStore
    {
        private static readonly List<ItemTransactionDocument> Documents = new List<ItemTransactionDocument>();
        private static readonly Dictionary<Guid, List<ItemBatch>> DetailBatches = new Dictionary<Guid, List<ItemBatch>>();

        internal static ItemTransactionDocument Find(int type, int series, int number)
        {
            lock (Documents) return Documents.FirstOrDefault(d => d.Type == type && d.Series == series && d.Number == number);
        }

        internal static ItemTransactionDocument FindByReference(int type, int series, string reference)
        {
            lock (Documents) return Documents.FirstOrDefault(d => d.Type == type && d.Series == series && string.Equals(d.ExtraDocReference, reference, StringComparison.OrdinalIgnoreCase));
        }

        internal static T Read<T>(ItemTransactionDocument stored) where T : ItemTransactionDocument
        {
            lock (Documents) return stored?.Copy() as T;
        }

        /// <summary>Numbers a new document (next free number of its type and series) and keeps it.</summary>
        internal static bool Write(ItemTransactionDocument document)
        {
            lock (Documents)
            {
                if (document.IsNew)
                {
                    document.Number = Documents.Where(d => d.Type == document.Type && d.Series == document.Series).Select(d => d.Number).DefaultIfEmpty(0).Max() + 1;
                    if (document.Guid == Guid.Empty) document.Guid = Guid.NewGuid();
                }
                int index = Documents.FindIndex(d => d.Type == document.Type && d.Series == document.Series && d.Number == document.Number);
                if (!document.IsNew && index < 0) return false;
                document.IsNew = false;
                var stored = document.Copy();
                // Lines read back without their lots keep the lots stored before.
                foreach (var detail in (document.Details ?? new List<SalesDocumentDetail>()).Where(d => d.Batches != null))
                    DetailBatches[detail.Guid] = detail.Batches.Select(b => b.Copy()).ToList();
                if (index < 0) Documents.Add(stored); else Documents[index] = stored;
                return true;
            }
        }

        internal static List<ItemBatch> GetBatches(Guid detail)
        {
            lock (Documents) return DetailBatches.TryGetValue(detail, out var batches) ? batches.Select(b => b.Copy()).ToList() : new List<ItemBatch>();
        }
    }

    public class SalesDocumentProvider
    {
        public SalesDocumentProvider(DbUniversal db) { }

        public T Get<T>(DocumentIdentifier identifier) where T : ItemTransactionDocument
            => identifier == null ? null : DocumentStore.Read<T>(DocumentStore.Find(identifier.DocumentType, identifier.Series, identifier.Number));

        /// <summary>Loads the lots of a line (a document read leaves them out).</summary>
        public void GetDetailBatches(SalesDocumentDetail detail) => detail.Batches = DocumentStore.GetBatches(detail.Guid);

        /// <summary>The document of this type and series carrying the external reference, or null.</summary>
        public DocumentIdentifier AlreadyExistExtraDocReference(int documentType, int series, string reference)
        {
            var document = DocumentStore.FindByReference(documentType, series, reference);
            return document == null ? null : new DocumentIdentifier(document.Type, document.Series, document.Number);
        }
    }

    public class TransportationDocumentProvider
    {
        public TransportationDocumentProvider(DbUniversal db) { }

        public bool UpdateATDocCodeID(int number, int series, int documentType, string atDocCodeId)
        {
            var stored = DocumentStore.Find(documentType, series, number);
            if (stored == null) return false;
            stored.ATDocCodeId = atDocCodeId;
            return true;
        }
    }
}

namespace XDPeople.Data.Providers
{
    /// <summary>Tax codes by region, from the ERP's tax list.</summary>
    public class TaxCodeProvider
    {
        public TaxCodeProvider(DbUniversal db) { }

        public XConfigTaxesBE GetPrimaryTax(int taxId, int regionId)
            => GlobalVars.GlobalListTaxes.FirstOrDefault(t => t.Id == taxId && (t.RegionId == 0 || t.RegionId == regionId));

        public XConfigTaxesBE GetSecondaryTax(int taxId, int regionId)
        {
            var primary = GetPrimaryTax(taxId, regionId);
            return primary == null || primary.SecondaryTaxId == 0 ? null : GetPrimaryTax(primary.SecondaryTaxId, regionId);
        }
    }

    /// <summary>Print layouts; one built-in invoice layout per document class is always there.</summary>
    public class LayoutProvider : CacheProvider<Layout>
    {
        internal static readonly List<Layout> Layouts = new[] { nameof(SalesDocument), nameof(PurchaseDocument), nameof(StockDocument) }
            .Select(name => new Layout { Guid = Guid.NewGuid(), Name = name, Path = @"Layouts\" + name, LayoutType = LayoutTypes.Invoice, ContentType = LayoutProjectType.HtmlPdf, IsDefault = true })
            .ToList();

        public LayoutProvider(DbUniversal db)
            : base(db, () => Layouts, e => e.Guid, e => 0, (e, id) => { if (e.Guid == Guid.Empty) e.Guid = Guid.NewGuid(); }) { }

        public Layout Get(Guid guid) => Find(l => l.Guid == guid);

        public Layout GetDefaultLayout(string path, LayoutTypes type)
        {
            lock (Layouts)
                return Layouts.Where(l => string.Equals(l.Path, path, StringComparison.OrdinalIgnoreCase) && l.LayoutType == type)
                              .OrderByDescending(l => l.IsDefault).FirstOrDefault();
        }
    }
}
