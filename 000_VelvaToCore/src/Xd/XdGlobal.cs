// Texts of the XD connector (002).
namespace VelvaTo.Core.Localization
{
    public static partial class Global
    {
        /// <summary>
        /// Each text is an expression-bodied property that returns a fixed literal, so every read
        /// gives the same string.
        /// </summary>
        public static string ErrorItemNotFound => "Item not found.";
        public static string ErrorItemIDCannotHaveMoreThan25Characters => "The item ID cannot have more than 25 characters.";
        public static string DocumentNotHaveLines => "The document has no lines";
        public static string TaxExemptionReason => "A tax exemption reason is missing";
        public static string ErrorCustomerOrSupplierNotFoundOrCreated => "The customer or supplier was not found and could not be created";
        /// <summary>
        /// The text ends at "for" with no full stop, so it reads as a sentence only once a subject
        /// is appended after it.
        /// </summary>
        public static string ErrorZoneNotFoundFor => "No tax zone was found for";
        public static string ErrorCountryNotFoundForCustomer => "No country was found for the customer";
        /// <summary>
        /// The #contractReferenceNumber# token is part of the literal, and this property returns it
        /// unchanged.
        /// </summary>
        public static string ErrorDocumentWithSameContractReferenceNumberFound => "A document with the contract reference number #contractReferenceNumber# already exists.";
    }
}
