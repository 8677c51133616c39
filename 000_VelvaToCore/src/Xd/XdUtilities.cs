// Helpers of the XD connector (002).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("VelvaTo.XD")]

namespace VelvaTo.Core
{
    /// <summary>
    /// The ERP product a connector works with.
    /// </summary>
    public class SmartApp
    {
        public enum SageProduct
        {
            XDGC
        }
    }

    public static class Defaults
    {
        /// <summary>Portugal, the home country of the ERP's companies.</summary>
        public const string CountryID = "pt";
    }
}

namespace VelvaTo.Core.Helpers
{
    /// <summary>
    /// The gate at the start of a Web request: it passes only when the app is configured,
    /// licensed and its controllers are built.
    /// </summary>
    public class SmartRequest
    {
        private readonly ISmartApp _smartApp;

        public SmartRequest(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        public SmartResponse Init()
        {
            if (_smartApp == null || !_smartApp.IsValidConfig || !_smartApp.IsValidLicense)
                return new SmartResponse().Fail(HttpStatusCode.ServiceUnavailable, "not_licensed", Localization.Global.InfoNeedValidLicense, null);
            if (_smartApp.SageControllers == null)
                return new SmartResponse().Fail(HttpStatusCode.ServiceUnavailable, "not_initialized", "The application is not initialized.", null);
            return new SmartResponse { Status = HttpStatusCode.OK };
        }
    }
}

namespace VelvaTo.Core.Utilities
{
    /// <summary>
    /// Runs print jobs one at a time; a job that waits longer than Timeout for its turn fails.
    /// </summary>
    public static class PrintQueue
    {
        private static readonly SemaphoreSlim Gate = new SemaphoreSlim(1, 1);

        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(2);

        public static T Execute<T>(Func<T> operation)
        {
            if (!Gate.Wait(Timeout))
                throw new TimeoutException("Another print job is still running.");
            try
            {
                return operation();
            }
            finally
            {
                Gate.Release();
            }
        }
    }

    public static class NifUtility
    {
        /// <summary>
        /// A Portuguese tax number ("prt") has 9 digits and a modulo-11 check digit; other
        /// countries' numbers are only required to be present.
        /// </summary>
        public static bool IsValidContrib(string number, string country)
        {
            number = number?.Trim();
            if (string.IsNullOrEmpty(number))
                return false;
            if (!string.Equals(country, "prt", StringComparison.OrdinalIgnoreCase))
                return true;
            if (number.Length != 9 || !number.All(char.IsDigit))
                return false;

            int sum = 0;
            for (int i = 0; i < 8; i++)
                sum += (number[i] - '0') * (9 - i);
            int check = 11 - sum % 11;
            return (check >= 10 ? 0 : check) == number[8] - '0';
        }
    }
}

namespace VelvaTo.Core.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Keeps the entries whose named property equals ("==") or differs from ("!=") the
        /// condition's value, compared as text without case; all conditions must hold.
        /// </summary>
        public static SmartResponse GetList<T>(this IEnumerable<T> list, List<EntityFilterCondition> filters)
        {
            IEnumerable<T> result = list ?? Enumerable.Empty<T>();
            foreach (var filter in filters ?? new List<EntityFilterCondition>())
            {
                var property = typeof(T).GetProperties().FirstOrDefault(p => string.Equals(p.Name, filter.Property, StringComparison.OrdinalIgnoreCase))
                    ?? throw new ArgumentException($"{typeof(T).Name} has no property {filter.Property}.", nameof(filters));
                bool equal = filter.Operator == "==";
                if (!equal && filter.Operator != "!=")
                    throw new ArgumentException($"Operator {filter.Operator} is not supported.", nameof(filters));
                result = result.Where(e => string.Equals(Convert.ToString(property.GetValue(e)), filter.Value, StringComparison.OrdinalIgnoreCase) == equal).ToList();
            }
            return new SmartResponse { Status = HttpStatusCode.OK, Data = result.ToList() };
        }
    }
}

namespace VelvaTo.Core.Converters
{
    public static partial class Converter
    {
        public static List<EnumValue> ConvertEnumToListItemType<TEnum>() where TEnum : struct, Enum
        {
            return Enum.GetValues(typeof(TEnum)).Cast<TEnum>().Select(v => new EnumValue { Value = Convert.ToInt32(v), Name = v.ToString() }).ToList();
        }
    }
}

namespace VelvaTo.Core.Lib.Classes
{
    public class ComboboxItem
    {
        public string Text { get; set; }
        public int Value { get; set; }
    }
}
