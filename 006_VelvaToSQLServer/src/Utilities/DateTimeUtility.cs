/*
 * Computes a date plus a fraction-of-a-day offset by running the arithmetic in SQL Server through
 * the injected app. Static helpers roll a date forward past weekends or widen it to its day's
 * first or last second.
 */
using System;
using System.Globalization;
using System.Runtime;

namespace VelvaTo.SQLServer.Utilities
{
    using VelvaTo.SQLServer.Interfaces;

    public class DateTimeUtility
    {
        private readonly ISmartApp _smartApp;

        public DateTimeUtility(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        /// <summary>
        /// HrAlt is read as a fraction of a day. It becomes seconds, and SQL Server adds seconds /
        /// 86400.0 days to midnight of DtAlt, so 0.5 gives 43200 seconds, which is noon of that
        /// date.
        /// </summary>
        public DateTime GetDateTime(DateTime DtAlt, double HrAlt)
        {
            // Invariant culture keeps the date literal and number text free of local separators,
            // so SQL Server reads them the same way.
            string value1 = DtAlt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

            double seconds = HrAlt * 86400;
            string value2 = seconds.ToString(CultureInfo.InvariantCulture);
            string query = "DECLARE @SDtAlt DateTime SET @SDtAlt = '" + value1 + "' SELECT @SDtAlt + '" + value2 +
                           "' / 86400.0 AS [DateTime]";
            return DateTime.Parse(new SQLUtility(this._smartApp).ExecuteCommandScalar(query, null)?.ToString());
        }

        /// <summary>
        /// A weekday is returned unchanged; Saturday and Sunday both move to the following Monday,
        /// keeping the time of day.
        /// </summary>
        public static DateTime GetNextWeekDay(DateTime dateTime)
        {
            for (DateTime newDate = dateTime; ; newDate = newDate.AddDays(1))
            {
                if (newDate.DayOfWeek != DayOfWeek.Saturday && newDate.DayOfWeek != DayOfWeek.Sunday)
                    return newDate;
            }
        }

        /// <summary>
        /// A null date yields null, as does a filter type outside the two cases. DateEnd gives
        /// 23:59:59 of the same day, so 5 March 14:20 becomes 5 March 23:59:59.
        /// </summary>
        public static DateTime? ChangeTimeByFilterType(DateTime? dateTime, DateFilterType dateFilterType)
        {
            DateTime? dateSearch = null;
            if (dateTime != null)
            {
                switch (dateFilterType)
                {
                    case DateFilterType.DateStart:
                        dateSearch = new DateTime(dateTime.Value.Year, dateTime.Value.Month, dateTime.Value.Day, 0, 0, 0);
                        break;
                    case DateFilterType.DateEnd:
                        dateSearch = new DateTime(dateTime.Value.Year, dateTime.Value.Month, dateTime.Value.Day, 0, 0, 0)
                            .AddDays(1).AddSeconds(-1);
                        break;
                }

            }

            return dateSearch;
        }

        public enum DateFilterType
        {
            DateStart,
            DateEnd,
        }
    }
}
