using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Linq;
namespace GalroVan.Universal.SelfHost.Models
{
    public class PerformTransactionRequest
    {
        /// <summary>
        /// ID of target profile which transactio should be performed on it
        /// </summary>
        [Required(ErrorMessage = "ProfileID is mandatory")]
        public string ProfileID { get; set; }

        /// <summary>
        /// Amount in Iran nationalt currency in Tooman.
        /// </summary>
        [Required(ErrorMessage = "Therer is no amount")]
        public double TransactionAmount { get; set; }

        /// <summary>
        /// Cash Flow
        /// </summary>
        [Required(ErrorMessage = "Cash flow is mandatory")]
        public PerformTransactionRequestCashFlow CashFlow { get; set; } = PerformTransactionRequestCashFlow.Plus;

        /// <summary>
        /// Custom data
        /// </summary>
        public JObject CustomData { get; set; }

        /// <summary>
        /// Printer IP
        /// </summary>
        public string Printer { get; set; }
    }

    public enum PerformTransactionRequestCashFlow
    {
        Plus = '+',
        Minus = '-'
    }
}
