// Stands in for a card payment terminal (a device on the network or a serial line): one device per
// address, answering payments, refunds and period start/stop from what it is sent.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PaymentTerminal
{
    public sealed class TerminalReply
    {
        public bool Approved { get; set; }
        public string Text { get; set; }
    }

    public sealed class Terminal
    {
        private static readonly Dictionary<string, Terminal> Devices = new Dictionary<string, Terminal>(StringComparer.OrdinalIgnoreCase);

        private readonly object _lock = new object();
        private int _sequence;
        private bool _periodOpen;
        private int _periodCount;
        private decimal _periodTotal;

        /// <summary>The device at the address; null when no address is given.</summary>
        public static Terminal At(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
                return null;
            lock (Devices)
            {
                if (!Devices.TryGetValue(address, out var terminal))
                    Devices[address] = terminal = new Terminal();
                return terminal;
            }
        }

        /// <summary>"+" takes a payment, "-" gives a refund. An open period counts it in its totals.</summary>
        public TerminalReply Transaction(string cashFlow, double amount)
        {
            lock (_lock)
            {
                if (cashFlow != "+" && cashFlow != "-")
                    return Refused("Unknown cash flow '" + cashFlow + "'");
                if (!(amount > 0))
                    return Refused("Amount must be greater than zero");

                var reference = DateTime.Now.ToString("yyMMdd", CultureInfo.InvariantCulture) + (++_sequence).ToString("D6", CultureInfo.InvariantCulture);
                if (_periodOpen)
                {
                    _periodCount++;
                    _periodTotal += cashFlow == "+" ? (decimal)amount : -(decimal)amount;
                }
                return new TerminalReply
                {
                    Approved = true,
                    Text = (cashFlow == "+" ? "Payment" : "Refund") + " of " + Money(amount) + " approved, reference " + reference
                };
            }
        }

        public TerminalReply StartPeriod()
        {
            lock (_lock)
            {
                if (_periodOpen)
                    return Refused("Period already open");
                _periodOpen = true;
                _periodCount = 0;
                _periodTotal = 0;
                return new TerminalReply { Approved = true, Text = "Period opened" };
            }
        }

        public TerminalReply StopPeriod()
        {
            lock (_lock)
            {
                if (!_periodOpen)
                    return Refused("No open period");
                _periodOpen = false;
                return new TerminalReply { Approved = true, Text = "Period closed: " + _periodCount + " transaction(s), total " + Money((double)_periodTotal) };
            }
        }

        private static string Money(double amount) => amount.ToString("0.00", CultureInfo.InvariantCulture);

        private static TerminalReply Refused(string text) => new TerminalReply { Approved = false, Text = "Refused: " + text };
    }
}
