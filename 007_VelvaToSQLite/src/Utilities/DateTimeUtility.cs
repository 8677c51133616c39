/*
 * Turns a date plus a fractional number of days into a DateTime by having SQLite's datetime
 * function add the offset, moves weekend dates forward to Monday, and widens a date to the first
 * or last second of its day for range filters. Only GetDateTime uses the stored ISmartApp, handing
 * it to a new SQLUtility on each call; the static helpers need no state.
 */
using VelvaTo.SQLite.Interfaces;
using System;
using System.Globalization;

namespace VelvaTo.SQLite.Utilities
{
    public class DateTimeUtility
    {
        private ISmartApp _smartApp;

        public DateTimeUtility(ISmartApp smartApp)
        {
            this._smartApp = smartApp;
        }

        public DateTime GetDateTime(DateTime DtAlt, Double HrAlt)
        {
            // The ISO form with dashes is what the SQLite datetime function receives as
            // its first argument.
            string dt = DtAlt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // For example, 0.5 becomes 43200, so the query adds twelve hours.
            string seconds = (HrAlt * 86400).ToString(CultureInfo.InvariantCulture);  // convert days to seconds

            // Only the date part of DtAlt reaches the query, so any time of day it carries is
            // dropped and the offset counts from midnight.
            string sel = "SELECT datetime('" + dt + "', '" + seconds + " seconds')";

            // SQLite returns the result as text, which is parsed back into a DateTime.
            return DateTime.Parse(new SQLUtility(this._smartApp).ExecuteCommandScalar(sel, null)?.ToString());
        }
        public static DateTime GetNextWeekDay(DateTime dateTime)
        {
            DateTime newDate = dateTime;
            // Saturday advances two days and Sunday one, both landing on Monday; weekdays come
            // back unchanged.
            while (newDate.DayOfWeek == DayOfWeek.Saturday || newDate.DayOfWeek == DayOfWeek.Sunday)
            {
                newDate = newDate.AddDays(1);
            }
            return newDate;
        }
        public static DateTime? ChangeTimeByFilterType(DateTime? dateTime, DateFilterType dateFilterType)
        {
            DateTime? date = null;
            // A null input gives null.
            if (dateTime != null)
            {
                switch (dateFilterType)
                {
                    case DateFilterType.DateStart:
                        date = new DateTime(((DateTime)dateTime).Year, ((DateTime)dateTime).Month, ((DateTime)dateTime).Day, 0, 0, 0);
                        break;
                    case DateFilterType.DateEnd:
                        // Midnight plus one day minus one second gives 23:59:59 of the same day,
                        // the inclusive end of that day.
                        date = new DateTime(((DateTime)dateTime).Year, ((DateTime)dateTime).Month, ((DateTime)dateTime).Day, 0, 0, 0);
                        date = date?.AddDays(1);
                        date = date?.AddSeconds(-1);
                        break;
                }

            }
            return date;
        }
        public enum DateFilterType
        {
            DateStart,
            DateEnd
        }
    }
}
