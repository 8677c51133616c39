// API models of the XD connector (002): what its controllers read, write and map to the XD entities.
using System;
using System.Collections.Generic;
using VelvaTo.Core.Models.BodySchemas;
using static VelvaTo.Core.Enums.Enums;

namespace VelvaTo.Core.Models
{
    /// <summary>
    /// One filter for EnumerableExtensions.GetList, which applies every condition in turn, so an
    /// entry is kept only if all of them hold. For example, {Property="countryid", Operator="==",
    /// Value="PT"} over a list of Country keeps the entries whose CountryID is "pt".
    /// </summary>
    public class EntityFilterCondition
    {
        /// <summary>
        /// Matched against T's public property names without regard to case, and a name that
        /// matches none makes GetList throw ArgumentException.
        /// </summary>
        public string Property { get; set; }
        /// <summary>
        /// Only the exact strings "==" and "!=" are accepted, and any other operator makes GetList
        /// throw ArgumentException.
        /// </summary>
        public string Operator { get; set; }
        /// <summary>
        /// Compared without regard to case with Convert.ToString of the property's value, which
        /// turns a null value into an empty string, so such a value matches "" and never a null
        /// Value.
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// A plain postal address with City as free text, the shape Party uses for BillingAddress and
    /// ShippingAddress.
    /// </summary>
    public class Address
    {
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string CountryID { get; set; }
    }

    /// <summary>
    /// Unlike Address it has its own AddressID and type and names the place by LocalityName. An
    /// AddressType that is never set reads as Main, the enum's 0.
    /// </summary>
    public class PartyAddress
    {
        public int AddressID { get; set; }
        public AddressTypeEnum AddressType { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string PostalCode { get; set; }
        public string LocalityName { get; set; }
        public string CountryID { get; set; }
    }

    /// <summary>The fields a bank account of a document and of a party share.</summary>
    public abstract class BankAccountData
    {
        public string AccessPassword { get; set; }
        public string AccountCheckDigit { get; set; }
        public string AccountNumber { get; set; }
        public double AllowedOverdraw { get; set; }
        public string BankAccountKey { get; set; }
        public string BankCode { get; set; }
        public string BankName { get; set; }
        public string BankSwift { get; set; }
        public double BorrowingRate { get; set; }
        public string BranchCode { get; set; }
        public int CCardAccountPayDay { get; set; }
        public int CCardAccountReferenceDay { get; set; }
        public string CountryName { get; set; }
        public double CurrencyExchange { get; set; }
        public double CurrencyFactor { get; set; }
        public bool DefaultBankAccount { get; set; }
        public string Description { get; set; }
        public string DirectDebitAuthorization { get; set; }
        public int DirectDebitFinalMonth { get; set; }
        public int DirectDebitFinalYear { get; set; }
        public double DirectDebitMaximumAmount { get; set; }
        public int DirectDebitStatus { get; set; }
        public bool DirectDebitWithBoundaries { get; set; }
        public double DiscBillsHandlingCharge { get; set; }
        public double DiscBillsInterestRate { get; set; }
        public bool DoNotExpressInReport { get; set; }
        public string FormattedDAN { get; set; }
        public string FormattedIBAN { get; set; }
        public bool Inactive { get; set; }
        public double LendingRate { get; set; }
        public double MaximumBalance { get; set; }
        public double MinimumBalance { get; set; }
        public string RemittanceAccount { get; set; }
        public string RemittanceSuffix { get; set; }
        public string RemittanceSuffix58 { get; set; }
        public bool UsedAsRemittanceDefault { get; set; }
        public bool UsedInBankReceipt { get; set; }
    }

    /// <summary>
    /// Holds the shared bank fields with "ID"-spelt keys and a double PartyID. It is the shape of
    /// Supplier.BankAccounts.
    /// </summary>
    public class BankAccount : BankAccountData
    {
        public string BankID { get; set; }
        public string CCardCurrentAccountID { get; set; }
        public string CurrencyID { get; set; }
        public int PartyAddressID { get; set; }
        public double PartyID { get; set; }
    }

    /// <summary>
    /// Holds the same shared fields as BankAccount, but its keys are spelt "Id" and it adds
    /// BankAccountId and CountryId. It is the shape of PartyInfo.AccountList.
    /// </summary>
    public class PartyBankAccount : BankAccountData
    {
        public int BankAccountId { get; set; }
        public string BankId { get; set; }
        public string CCardCurrentAccountId { get; set; }
        public string CountryId { get; set; }
        public string CurrencyId { get; set; }
        public int PartyAddressId { get; set; }
        public double PartyId { get; set; }
    }

    /// <summary>
    /// Both lists start empty, so a new PartyInfo gives empty lists rather than null until
    /// something assigns null.
    /// </summary>
    public class PartyInfo
    {
        public List<PartyAddress> AddressList { get; set; } = new List<PartyAddress>();
        public List<PartyBankAccount> AccountList { get; set; } = new List<PartyBankAccount>();
    }

    /// <summary>The fields customers and suppliers share.</summary>
    public abstract class Party
    {
        /// <summary>
        /// The IDs are typed to match their lookup models: ZoneID is short like Zone.ZoneID and
        /// TenderID is int like Tender.TenderID. PaymentID, though, is short while
        /// Payment.PaymentID is int, and LocalityID is double while LocalityCode.LocalityID is
        /// long.
        /// </summary>
        public string OrganizationName { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// For country "prt", NifUtility.IsValidContrib accepts such a number only if it has 9
        /// digits with a modulo-11 check digit. For 12345678_, the weights 9 down to 2 give a sum
        /// of 156, and 156 % 11 = 2, so the check digit is 11 - 2 = 9, making "123456789" valid.
        /// </summary>
        public string FederalTaxId { get; set; }
        public string CountryID { get; set; }
        public string ProvinceID { get; set; }
        public double LocalityID { get; set; }
        public string City { get; set; }
        public short ZoneID { get; set; }
        public short PaymentID { get; set; }
        public int TenderID { get; set; }
        public short EntityFiscalStatusID { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string PostalCode { get; set; }
        public string Telephone1 { get; set; }
        public string Telephone2 { get; set; }
        public string Telephone3 { get; set; }
        public string Telephone4 { get; set; }
        public string MobileTelephone1 { get; set; }
        public string MobileTelephone2 { get; set; }
        /// <summary>
        /// BillingAddress and ShippingAddress have no initializer and stay null unless set. They
        /// sit beside the flat AddressLine1, PostalCode and City fields, and nothing here keeps the
        /// two in step.
        /// </summary>
        public Address BillingAddress { get; set; }
        public Address ShippingAddress { get; set; }
    }

    public class Customer : Party
    {
        /// <summary>
        /// CustomerID is a double, while TransactionBase.PartyID holds a party as a string.
        /// </summary>
        public double CustomerID { get; set; }
        public double SalesmanId { get; set; }
        public string CarrierID { get; set; }
        /// <summary>
        /// PriceLineID is short here and in ContractList, but int in SalePrice.
        /// </summary>
        public short PriceLineID { get; set; }
        public short LimitType { get; set; }
    }

    public class Supplier : Party
    {
        public double SupplierID { get; set; }
        /// <summary>
        /// Both members start non-null, so a new Supplier has an empty BankAccounts list and a
        /// PartyInfo with empty lists.
        /// </summary>
        public List<BankAccount> BankAccounts { get; set; } = new List<BankAccount>();
        public PartyInfo PartyInfo { get; set; } = new PartyInfo();
    }

    /// <summary>
    /// The three dates are non-nullable, so a date that is never set reads as DateTime.MinValue
    /// rather than null.
    /// </summary>
    public class ContractList
    {
        public double CustomerID { get; set; }
        public string CustomerContractID { get; set; }
        public string DocumentToCreate { get; set; }
        public int WarehouseID { get; set; }
        public DateTime InitialDate { get; set; }
        public DateTime FinalDate { get; set; }
        public DateTime NextContractDate { get; set; }
        public bool ContractTaxIncluded { get; set; }
        public string SerialToCreate { get; set; }
        public short PriceLineID { get; set; }
    }

    /// <summary>
    /// Adds no members, so it has exactly the shape of ContractList.
    /// </summary>
    public class CustomerContract : ContractList
    {
    }

    public class Currency
    {
        public string CurrencyID { get; set; }
        public string Description { get; set; }
    }

    public class Family
    {
        public int FamilyID { get; set; }
        public string Description { get; set; }
    }

    public class Payment
    {
        public int PaymentID { get; set; }
        public string Description { get; set; }
        public int IncrementDays { get; set; }
    }

    /// <summary>
    /// SalesmanID is a double, the same type as Customer.SalesmanId and ItemTransaction.SalesmanID.
    /// </summary>
    public class Salesman
    {
        public double SalesmanID { get; set; }
        public string Name { get; set; }
        public bool Inactive { get; set; }
    }

    public class SystemUser
    {
        public int UserID { get; set; }
        public string Name { get; set; }
        public bool Inactive { get; set; }
    }

    /// <summary>
    /// Has no members, so an instance carries no data of its own.
    /// </summary>
    public class EmailConfiguration
    {
    }

    public class TaxGroup
    {
        public string TaxGroupID { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// TaxableGroupID is short, the type that Item.TaxableGroupID and
    /// ItemTransactionDetail.TaxableGroupID also use.
    /// </summary>
    public class TaxableGroup
    {
        public short TaxableGroupID { get; set; }
        public string Description { get; set; }
    }

    public class TaxTable
    {
        public int TaxSequenceID { get; set; }
        public string Description { get; set; }
        public double TaxRate { get; set; }
    }

    /// <summary>
    /// Carries both the numeric ZoneID that Party refers to and a text ZoneKey.
    /// </summary>
    public class Zone
    {
        public short ZoneID { get; set; }
        public string ZoneKey { get; set; }
        public string Description { get; set; }
    }

    public class Country
    {
        public string CountryID { get; set; }
        public string Description { get; set; }
    }

    public class UnitOfMeasure
    {
        public string UnitOfMeasureID { get; set; }
        public string Description { get; set; }
    }

    public class Warehouse
    {
        public int WarehouseID { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// LocalityID is a long here, while Party.LocalityID is a double.
    /// </summary>
    public class LocalityCode
    {
        public long LocalityID { get; set; }
        public string CountryID { get; set; }
        public string LocalityName { get; set; }
        public DateTime DtAlt { get; set; }
    }

    /// <summary>
    /// ProvinceID is text, like Party.ProvinceID, and each province row carries its own CountryID.
    /// </summary>
    public class ProvinceCode
    {
        public string ProvinceID { get; set; }
        public string CountryID { get; set; }
        public string ProvinceName { get; set; }
        public DateTime DtAlt { get; set; }
    }

    /// <summary>
    /// ColorID is short, the type that ColorItem, ItemColor, SalePrice and ItemStock use for their
    /// colour keys.
    /// </summary>
    public class Color
    {
        public short ColorID { get; set; }
        public string ColorKey { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Internal so that it does not meet System.Drawing.Size where both namespaces are imported;
    /// the XD connector sees it through InternalsVisibleTo.
    /// </summary>
    internal class Size
    {
        public short SizeID { get; set; }
        public string SizeKey { get; set; }
        public string Description { get; set; }
    }

    public class ColorItem
    {
        public short ColorID { get; set; }
    }

    public class ItemName
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Repeats the colour's ID and key alongside a nested Color object, and nothing here keeps the
    /// two in step.
    /// </summary>
    public class ItemColor
    {
        public short ColorID { get; set; }
        public string ColorKey { get; set; }
        public string ColorName { get; set; }
        public short SequenceNumber { get; set; }
        public Color Color { get; set; }
    }

    /// <summary>
    /// Must be internal, because it exposes Size through a public property, and C# rejects a more
    /// visible type that exposes a less visible one.
    /// </summary>
    internal class ItemSize
    {
        public short SizeID { get; set; }
        public string SizeKey { get; set; }
        public string SizeName { get; set; }
        public short SequenceNumber { get; set; }
        public Size Size { get; set; }
    }

    /// <summary>
    /// One price row per combination of item, price line, colour and size, holding both the price
    /// without tax and the price with tax.
    /// </summary>
    public class SalePrice
    {
        public string ItemID { get; set; }
        public int PriceLineID { get; set; }
        public short ColorID { get; set; }
        public short SizeID { get; set; }
        public double UnitPrice { get; set; }
        public double TaxIncludedPrice { get; set; }
    }

    /// <summary>
    /// Stock is held per item, warehouse, colour and size. The movement dates are nullable, so a
    /// missing date reads as null rather than DateTime.MinValue.
    /// </summary>
    public class ItemStock
    {
        public string ItemID { get; set; }
        public int WarehouseID { get; set; }
        public short ColorID { get; set; }
        public short SizeID { get; set; }
        public double AvailableQty { get; set; }
        public double PhysicalQty { get; set; }
        public DateTime? LastReceivedDate { get; set; }
        public DateTime? LastOutgoingDate { get; set; }
    }

    public class ItemLot
    {
        public string ItemID { get; set; }
        public string LotID { get; set; }
        /// <summary>
        /// Non-nullable, unlike LotReference.ExpirationDate, so a lot built without a date reads
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ExpirationDate { get; set; }
    }

    /// <summary>
    /// None of the four lists has an initializer, so they are null until set. LotList holds plain
    /// objects, so its entries have no fixed shape. Global holds a message for an ItemID longer
    /// than 25 characters, but nothing in this class checks the length.
    /// </summary>
    public class Item
    {
        public string ItemID { get; set; }
        public string Description { get; set; }
        public int ItemType { get; set; }
        public int FamilyID { get; set; }
        /// <summary>
        /// SupplierID is an int here, while Supplier.SupplierID is a double.
        /// </summary>
        public int SupplierID { get; set; }
        public short TaxableGroupID { get; set; }
        public List<SalePrice> SalePrices { get; set; }
        public List<ItemStock> Stock { get; set; }
        public List<ItemColor> Colors { get; set; }
        public List<object> LotList { get; set; }
    }

    /// <summary>
    /// The members are numbered 0 to 6 in the order written, so a Tender whose kind is never set
    /// reads as Cash.
    /// </summary>
    public enum TenderKind
    {
        Cash,
        Cheque,
        CreditCard,
        Debit,
        GiftCard,
        Meal,
        Transfer
    }

    public class Tender
    {
        public int TenderID { get; set; }
        public TenderKind TenderKind { get; set; }
    }

    public class TaxValue
    {
        public string TaxGroupId { get; set; }
        public string TaxCode { get; set; }
        public double TaxRate { get; set; }
        public double TotalAmount { get; set; }
        public double TotalTaxAmount { get; set; }
        public double TotalIncidenceAmount { get; set; }
    }

    /// <summary>
    /// Has one answer slot per type, all present at once. DateAnswer is non-nullable and
    /// NumberAnswer is an int, so unanswered slots read DateTime.MinValue and 0.
    /// </summary>
    public class ExtraFieldList
    {
        public string ExtraFieldID { get; set; }
        public string TextAnswer { get; set; }
        public string MemoAnswer { get; set; }
        public DateTime DateAnswer { get; set; }
        public int NumberAnswer { get; set; }
        public bool BooleanAnswer { get; set; }
    }

    public class ItemTransactionDetail
    {
        public string ItemID { get; set; }
        public string Description { get; set; }
        public double Quantity { get; set; }
        public double UnitPrice { get; set; }
        public double TaxIncludedPrice { get; set; }
        public double TaxRate { get; set; }
        public short TaxableGroupID { get; set; }
        public List<TaxValue> Taxes { get; set; }
        public double DiscountPercent { get; set; }
        public double DiscountValue { get; set; }
        public double StockUnits { get; set; }
        public double PackQuantity { get; set; }
        public string UnitOfSaleID { get; set; }
        public int WarehouseID { get; set; }
        public double SupplierID { get; set; }
        /// <summary>
        /// LotReference comes from the BodySchemas namespace further down, brought in by the using
        /// directive at the top.
        /// </summary>
        public LotReference Lot { get; set; }
    }

    /// <summary>The document fields stock and item transactions share.</summary>
    public abstract class TransactionBase
    {
        public string TransDocument { get; set; }
        public string TransSerial { get; set; }
        public double TransDocNumber { get; set; }
        public string PartyID { get; set; }
        public DateTime CreateDate { get; set; }
        public List<ItemTransactionDetail> Details { get; set; }
    }

    /// <summary>
    /// Adds no members, so a stock transaction carries only the shared fields.
    /// </summary>
    public class StockTransaction : TransactionBase
    {
    }

    /// <summary>
    /// Several values appear twice, as an ID and as an object: SalesmanID and Salesman, TenderID
    /// and Tender, and the load and unload place objects and their flat lines. Nothing here keeps
    /// the pairs in step. TenderLineItem starts as an empty list, while ExtraFieldList starts null.
    /// </summary>
    public class ItemTransaction : TransactionBase
    {
        public string ATDocCodeId { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime SystemEntryDate { get; set; }
        public DateTime ActualDeliveryDate { get; set; }
        public DateTime DeferredPaymentDate { get; set; }
        public string CurrencyID { get; set; }
        public Currency BaseCurrency { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// Global holds a message for when a document with the same contract reference number
        /// already exists.
        /// </summary>
        public string ContractReferenceNumber { get; set; }
        public string OriginatingON { get; set; }
        public int DefaultWarehouse { get; set; }
        public string TaxRegionId { get; set; }
        public bool TransactionTaxIncluded { get; set; }
        public double TotalAmount { get; set; }
        public double TotalFreightAmount { get; set; }
        public double TotalFreightAmountWithTax { get; set; }
        public string TotalFreightAmountWithTaxItemID { get; set; }
        public double SalesmanID { get; set; }
        public Salesman Salesman { get; set; }
        public int TenderID { get; set; }
        public Tender Tender { get; set; }
        public List<Tender> TenderLineItem { get; set; } = new List<Tender>();
        public List<ExtraFieldList> ExtraFieldList { get; set; }
        public string PartyOrganizationName { get; set; }
        public string PartyAddressLine1 { get; set; }
        public string PartyAddressLine2 { get; set; }
        public string PartyPostalCode { get; set; }
        public string PartyCountryID { get; set; }
        public PartyAddress LoadPlaceAddress { get; set; }
        public string LoadPlaceAddressLine1 { get; set; }
        public string LoadPlaceAddressLine2 { get; set; }
        public string LoadPlacePostalCode { get; set; }
        public PartyAddress UnloadPlaceAddress { get; set; }
        public string UnloadPlaceAddressLine1 { get; set; }
        public string UnloadPlaceAddressLine2 { get; set; }
        public string UnloadPlacePostalCode { get; set; }
        public string UnloadPlaceCountryID { get; set; }
    }

    /// <summary>
    /// PdfBase64 holds the PDF's bytes as Base64 text, and PdfFileName gives the name to save them
    /// under.
    /// </summary>
    public class ItemTransactionPrint
    {
        public string PdfFileName { get; set; }
        public string PdfBase64 { get; set; }
    }

    public class CommunicateTransDocToATResponse
    {
        public string TransmissionStatus { get; set; }
        /// <summary>
        /// The same ATDocCodeId field also appears on ItemTransaction.
        /// </summary>
        public string ATDocCodeId { get; set; }
    }

    /// <summary>
    /// Converter.ConvertEnumToListItemType fills this with each member's number and name. For
    /// TransactionType that gives {0, "Sales"}, {1, "Purchase"} and {2, "Stock"}.
    /// </summary>
    public class EnumValue
    {
        public int Value { get; set; }
        public string Name { get; set; }
    }

    public class CloseTillSessionRequest
    {
        /// <summary>
        /// The date is kept as text rather than DateTime, so its yyyy-MM-dd form is not enforced by
        /// the type.
        /// </summary>
        public string TillID { get; set; }
        /// <summary>yyyy-MM-dd; not in the future.</summary>
        public string BusinessDayDate { get; set; }
        /// <summary>Needed when the till has more than one session that day.</summary>
        public int? SessionID { get; set; }
    }

    /// <summary>
    /// SessionID is not nullable here, while the request's is. ClosedAt is nullable, so it can be
    /// null while IsOpen is true.
    /// </summary>
    public class CloseTillSessionResponse
    {
        public string TillID { get; set; }
        public string BusinessDayDate { get; set; }
        public int SessionID { get; set; }
        public bool IsOpen { get; set; }
        public DateTime? ClosedAt { get; set; }
        /// <summary>True when the session was closed before this request.</summary>
        public bool AlreadyClosed { get; set; }
    }
}

namespace VelvaTo.Core.Models.BodySchemas
{
    /// <summary>
    /// ExpirationDate is nullable, so a lot reference can carry no date.
    /// </summary>
    public class LotReference
    {
        public string LotID { get; set; }
        public DateTime? ExpirationDate { get; set; }
    }

    public class BarcodeBE
    {
        public string Barcode { get; set; }
    }

    /// <summary>
    /// Success defaults to false, so a result that never sets it reads as a failure.
    /// </summary>
    public class ServiceResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
