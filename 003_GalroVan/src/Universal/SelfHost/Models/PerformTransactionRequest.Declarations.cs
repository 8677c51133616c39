using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Linq;
namespace GalroVan.Universal.SelfHost.Models
{
    public partial class PerformTransactionRequest
    {
        /// <summary>
        /// ID of target profile which transactio should be performed on it
        /// </summary>
        [Required(ErrorMessage = "ProfileID is mandatory")]
        public partial string ProfileID { get; set; }

        /// <summary>
        /// Amount in Iran nationalt currency in Tooman.
        /// </summary>
        [Required(ErrorMessage = "Therer is no amount")]
        public partial double TransactionAmount { get; set; }

        /// <summary>
        /// Cash Flow
        /// </summary>
        [Required(ErrorMessage = "Cash flow is mandatory")]
        public partial PerformTransactionRequestCashFlow CashFlow { get; set; }

        /// <summary>
        /// Custom data
        /// </summary>
        public partial JObject CustomData { get; set; }

        /// <summary>
        /// Printer IP
        /// </summary>
        public partial string Printer { get; set; }
    }

    public enum PerformTransactionRequestCashFlow
    {
        Plus = '+',
        Minus = '-'
    }
}
