// Stands in for the XD ERP's SDK: its in-memory caches (GlobalVars), session settings and small utilities.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using XDPeople.Entities;
using XDPeople.Utils.Printing;

namespace XDPeople.Utils
{
    /// <summary>
    /// The ERP's caches. The providers keep them: what a provider saves shows here at once.
    /// </summary>
    public static class GlobalVars
    {
        public static Dictionary<string, Entity> GlobalDictionaryEntities { get; set; } = new Dictionary<string, Entity>();
        public static IEnumerable<Entity> GlobalListEntity => GlobalDictionaryEntities.Values;

        public static List<DocumentCurrencyBE> GlobalCurrencyList { get; set; } = new List<DocumentCurrencyBE>();
        public static DocumentCurrencyBE GlobalActualCurrency { get; set; }
        public static List<ItemGroupBE> GlobalListItemGroups { get; set; } = new List<ItemGroupBE>();
        public static List<ItemBE> GlobalListItemBE { get; set; } = new List<ItemBE>();
        public static List<ItemUnitBE> GlobalListItemUnit { get; set; } = new List<ItemUnitBE>();
        public static List<PaymentModeBE> GlobalListPaymentMode { get; set; } = new List<PaymentModeBE>();
        public static List<XConfigPaymentTypeBE> GlobalListPaymentType { get; set; } = new List<XConfigPaymentTypeBE>();
        public static List<UserBE> GlobalListEmployee { get; set; } = new List<UserBE>();
        public static List<XConfigRegionBE> GlobalListRegions { get; set; } = new List<XConfigRegionBE>();
        public static List<XConfigTaxesBE> GlobalListTaxes { get; set; } = new List<XConfigTaxesBE>();
        public static List<XConfigTaxGroupBE> GlobalListTaxesGroups { get; set; } = new List<XConfigTaxGroupBE>();
        public static List<XConfigCountryBE> GlobalListCountries { get; set; } = new List<XConfigCountryBE>();
        public static XConfigBE GlobalXConfigBE { get; set; } = new XConfigBE();
        public static List<WarehouseBE> GlobalListWarehouses { get; set; } = new List<WarehouseBE>();
        public static List<XConfigDocumentTypeBE> GlobalListXConfigDocumentsTypes { get; set; } = new List<XConfigDocumentTypeBE>();
        public static List<XConfigDocumentSeriesBE> GlobalListXConfigDocumentsSeries { get; set; } = new List<XConfigDocumentSeriesBE>();
        public static List<BusinessAccount> GlobalListBusinessAccount { get; set; } = new List<BusinessAccount>();
        public static bool IsOffline { get; set; }
    }

    public enum PaymentMechanism { Cash, Cheque, ChequePost, CreditCard, Voucher, WireTransfer, DebitCard, TicketMeal }

    /// <summary>The ERP's licence. None is installed here, so no module is licensed.</summary>
    public static class XDLicence
    {
        public static string ModulesString { get; }
    }

    /// <summary>The session's logged-in user.</summary>
    public static class SystemSettings
    {
        public static UserBE CurrentUser { get; set; }
    }

    /// <summary>The terminal's settings (the ERP reads them from its ini file).</summary>
    public static class IniFile
    {
        public static TerminalConfiguration TerminalConfiguration { get; set; } = new TerminalConfiguration();
    }

    public class TerminalConfiguration
    {
        public TerminalMisc TerminalMisc { get; set; } = new TerminalMisc();
        public ListDocPrintConfig ListDocPrintConfig { get; set; } = new ListDocPrintConfig();
    }

    public class TerminalMisc
    {
        public bool HideCashierOpeningValue { get; set; }
    }

    public class ListDocPrintConfig
    {
        public List<DocPrintConfig> ListPrintConfig { get; set; } = new List<DocPrintConfig>();
    }

    public class FunctionResponse
    {
        private readonly List<string> _errors = new List<string>();

        public FunctionResponse(bool success) => Success = success;

        public FunctionResponse(bool success, string error) : this(success) => _errors.Add(error);

        public bool Success { get; }

        public string GetErrorMessage() => string.Join(Environment.NewLine, _errors);
    }

    public static class Log
    {
        public static void Write(Exception ex) => Trace.TraceError(ex.ToString());
    }

    /// <summary>
    /// Client of the tax authority's document web service. There is no network here: the answer
    /// is worked out from the document itself ([0] status, [2] error text, [4] document code).
    /// </summary>
    public class ATWebService
    {
        private string _publicKeyPath = "ATPublicKey.cer";
        private string _clientCertificatePath = "ClientCertificate.pfx";

        internal string[] Submit(ItemTransactionDocument document)
        {
            var errors = new List<string>();
            if (document.Number <= 0) errors.Add("Documento sem número.");
            if (document.IsVoid) errors.Add("Documento anulado.");
            if (document.Details == null || document.Details.Count == 0) errors.Add("Documento sem linhas.");
            if (document.LoadPlace == null || document.UnloadPlace == null) errors.Add("Locais de carga e descarga em falta.");
            if (errors.Count > 0)
                return new[] { "NOK", "", string.Join(" ", errors), "", "" };

            string code = !string.IsNullOrEmpty(document.ATDocCodeId) ? document.ATDocCodeId : ((uint)document.Guid.GetHashCode()).ToString("000000000");
            return new[] { "OK", "", "", "", code };
        }
    }
}
