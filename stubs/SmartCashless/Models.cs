// Stands in for the cashless payment library's models: results, the profile list and the settings of
// each terminal provider.
using System.Collections.Generic;
using Newtonsoft.Json;
using SmartDigit.SmartCashless.Sage.Interfaces;
using static SmartDigit.SmartCashless.Sage.Enums.Enums;

namespace SmartDigit.SmartCashless.Sage.Models
{
    public class PerformTransactionResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public class ProfileContainer
    {
        public List<IProviderSettings> Profiles { get; set; } = new List<IProviderSettings>();
    }

    public abstract class ProviderSettings : IProviderSettings
    {
        public string ID { get; set; }
        public string ProfileName { get; set; }
        public Provider ProviderID { get; set; }

        /// <summary>Where the terminal is reached; empty when the profile names none.</summary>
        [JsonIgnore]
        public abstract string TerminalAddress { get; }
    }

    /// <summary>A terminal on the network.</summary>
    public class NetworkTerminalSettings : ProviderSettings
    {
        public string Host { get; set; }
        public int Port { get; set; }

        public override string TerminalAddress => string.IsNullOrWhiteSpace(Host) ? null : Host + ":" + Port;
    }

    /// <summary>A terminal on a serial line.</summary>
    public class SerialTerminalSettings : ProviderSettings
    {
        public string PortName { get; set; }
        public int BaudRate { get; set; }

        public override string TerminalAddress => PortName;
    }
}
