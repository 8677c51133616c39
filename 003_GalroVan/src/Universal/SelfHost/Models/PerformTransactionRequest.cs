using Newtonsoft.Json.Linq;

namespace GalroVan.Universal.SelfHost.Models
{
    /// <summary>
    /// CashFlow defaults to Plus and CustomData to an empty object when the request omits them.
    /// </summary>
    public class PerformTransactionRequest
    {
        private string mProfileID;
        private double mTransactionAmount;
        private string mPrinter;
        private PerformTransactionRequestCashFlow mCashFlow = PerformTransactionRequestCashFlow.Plus;
        private JObject mCustomData = new JObject();

        public string ProfileID { get => mProfileID; set => mProfileID = value; }
        public double TransactionAmount { get => mTransactionAmount; set => mTransactionAmount = value; }
        public string Printer { get => mPrinter; set => mPrinter = value; }
        public PerformTransactionRequestCashFlow CashFlow { get => mCashFlow; set => mCashFlow = value; }
        public JObject CustomData { get => mCustomData; set => mCustomData = value; }
    }
}
