/*
 * Date helpers that add a fractional day span on the database side, skip weekends, and widen a
 * date to the start or end of its day for filters.
 */
using VelvaTo.XD.Interfaces;
using SmartSettings.Common;
using System;
using System.Globalization;

namespace VelvaTo.XD.Utilities
{
    public class DateTimeUtility
    {
        private ISmartApp SmartApp;
        public DateTimeUtility(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        /// <summary>
        /// HrAlt is a span in days, converted to seconds: 0.25 becomes 21600, which SEC_TO_TIME
        /// turns into 06:00:00 before ADDTIME adds it to DtAlt. Invariant culture keeps a dot as
        /// the decimal separator in both strings. The query result is parsed back with the current
        /// culture.
        /// </summary>
        public DateTime GetDateTime(DateTime DtAlt, double HrAlt)
        {
            //  Mit TimeSpan hat diese Funktion immer u.a. falsche Dezimalkomma-Rechnungen erzeugt, oder wegen Sommer/Winterzeit einen vollkommen falschen Zeitpunkt ergeben
            //  Stellt sich heraus, dass DATETIME-Arithmetik auf Datenbankebene für Datetime-Berechnungen bzw -additionen gemacht ist. (Sommerzeit-bewusst)

            string dt = DtAlt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            string hr = (HrAlt * 86400).ToString(CultureInfo.InvariantCulture);

            var neu = SQLUtility.ExecuteCommandScalar($@"
                SELECT STR_TO_DATE(
                    ADDTIME(
                        DATE_FORMAT('{dt}', '%Y-%m-%d %H:%i:%s'),
                        SEC_TO_TIME({hr})
                    ),
                    '%Y-%m-%d %H:%i:%s'
                )");

            return DateTime.Parse(neu?.ToString());
        }

        /// <summary>
        /// Returns the date unchanged on weekdays; Saturday moves two days and Sunday one day to
        /// reach Monday, keeping the time of day.
        /// </summary>
        public static DateTime GetNextWeekDay(DateTime dateTime)
        {
            DateTime weekDay = dateTime;
            while (weekDay.DayOfWeek == DayOfWeek.Saturday || weekDay.DayOfWeek == DayOfWeek.Sunday)
            {
                weekDay = weekDay.AddDays(1);
            }

            return weekDay;
        }

        /// <summary>
        /// DateStart gives midnight and DateEnd gives 23:59:59 of the same day, built as next
        /// midnight minus one second. A null input or any other filter type returns null.
        /// </summary>
        public static DateTime? ChangeTimeByFilterType(DateTime? dateTime, DateFilterType dateFilterType)
        {
            DateTime? result = null;

            if (dateTime.HasValue)
            {
                switch (dateFilterType)
                {
                    case DateFilterType.DateStart:
                        result = new DateTime(dateTime.Value.Year, dateTime.Value.Month, dateTime.Value.Day, 0, 0, 0);
                        break;
                    case DateFilterType.DateEnd:
                        var newDate = new DateTime(dateTime.Value.Year, dateTime.Value.Month, dateTime.Value.Day, 0, 0, 0);
                        newDate = newDate.AddDays(1);
                        result = newDate.AddSeconds(-1);
                        break;
                }
            }

            return result;
        }

        public enum DateFilterType
        {
            DateStart,
            DateEnd
        }
    }
}
