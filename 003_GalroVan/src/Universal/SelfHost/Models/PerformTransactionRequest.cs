/*
 * Holds the body of a transaction request: a profile id, an amount, a printer, a cash-flow
 * direction and free-form JSON data. Its partial properties are implemented with plain backing
 * fields.
 */
using Newtonsoft.Json.Linq;

namespace GalroVan.Universal.SelfHost.Models
{
    public partial class PerformTransactionRequest
    {
        private string mProfileID;
        private double mTransactionAmount;
        private string mPrinter;
        /// <summary>
        /// The direction is Plus unless the caller sets it.
        /// </summary>
        private PerformTransactionRequestCashFlow mCashFlow = PerformTransactionRequestCashFlow.Plus;
        /// <summary>
        /// Starts as an empty JObject rather than null, so readers need no null check unless a
        /// caller assigns null.
        /// </summary>
        private JObject mCustomData = new JObject();

        public partial string ProfileID { get => mProfileID; set => mProfileID = value; }
        public partial double TransactionAmount { get => mTransactionAmount; set => mTransactionAmount = value; }
        public partial string Printer { get => mPrinter; set => mPrinter = value; }
        public partial PerformTransactionRequestCashFlow CashFlow { get => mCashFlow; set => mCashFlow = value; }
        public partial JObject CustomData { get => mCustomData; set => mCustomData = value; }
    }
}
