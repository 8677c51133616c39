using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Linq;

namespace GalroVan.XD.SelfHost.Models
{
    /// <summary>
    /// A payment or refund on a profile's terminal. CashFlow defaults to Plus when the request omits it.
    /// </summary>
    public class PerformTransactionRequest
    {
        [Required(ErrorMessage = "ProfileID is mandatory")]
        public string ProfileID { get; set; }

        [Required(ErrorMessage = "Therer is no amount")]
        public double TransactionAmount { get; set; }

        [Required(ErrorMessage = "Cash flow is mandatory")]
        public PerformTransactionRequestCashFlow CashFlow { get; set; } = PerformTransactionRequestCashFlow.Plus;

        public JObject CustomData { get; set; }

        public string Printer { get; set; }
    }
}
