// Stands in for the cashless payment library's enums.
namespace SmartDigit.SmartCashless.Sage.Enums
{
    public static class Enums
    {
        /// <summary>The kind of payment terminal a profile drives.</summary>
        public enum Provider
        {
            None = 0,
            NetworkTerminal = 1,
            SerialTerminal = 2
        }

        public enum TpaPeriodState
        {
            Start = 0,
            Stop = 1
        }
    }
}
