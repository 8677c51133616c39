// Enums of the XD connector (002).
namespace VelvaTo.Core.Enums
{
    public static partial class Enums
    {
        /// <summary>Entity types the Changes route reports on.</summary>
        public enum ChangesEntityType
        {
            /// <summary>
            /// The members take the default values 0 to 9 in the order written (Customers 0,
            /// ItemPrices 9), so inserting a member renumbers every member after it.
            /// </summary>
            Customers,
            Suppliers,
            Items,
            Families,
            Countries,
            Provinces,
            Localities,
            Currencies,
            Warehouses,
            ItemPrices
        }

        public enum DocumentTypeEnum
        {
            Sales,
            Purchase,
            OrderReceipt,
            ITM
        }

        public enum TransactionType
        {
            Sales,
            Purchase,
            Stock
        }

        public enum AddressTypeEnum
        {
            Main,
            Shipping
        }

        public enum RequestFormat
        {
            /// <summary>
            /// Converter.ConvertEnumToListItemType turns these into EnumValue pairs, here Value 0
            /// for Json and 1 for FormData.
            /// </summary>
            Json,
            FormData
        }

        /// <summary>XD item type of an ordinary article.</summary>
        public enum ItemTypeEnum
        {
            /// <summary>
            /// The only member has the value 0, and Item.ItemType is a plain int rather than this
            /// enum.
            /// </summary>
            Articles
        }

        public enum ProductCategory
        {
            Articles,
            Services
        }

        public enum EmailMethod
        {
            /// <summary>
            /// None is 0, so an EmailMethod field that is never set reads as None.
            /// </summary>
            None,
            Smtp
        }
    }
}
