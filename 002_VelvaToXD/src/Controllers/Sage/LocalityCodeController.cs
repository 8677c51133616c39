/*
 * Answers locality-code queries by building a SQL string over the LocalityCodes table and reading
 * the rows through SQLUtility.GetDataTable. Get appends one equality condition for each non-empty
 * filter, plus a DtAlt lower bound when a date is given, and copies each row into a LocalityCode.
 * Changes reuses Get with only the date. A failure inside Get becomes a failed SmartResponse,
 * which Changes turns into an empty list.
 */
using VelvaTo.Core.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Text;
using XDPeople.Data;
using VelvaTo.Core.Extensions;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using VelvaTo.XD.Utilities;
using System.Linq;
using AutoMapper;
using XDPeople.Entities;
using XDPeople.Utils;


namespace VelvaTo.XD.Controllers.Sage
{
    public class LocalityCodeController
    {
        private ISmartApp SmartApp;
        private static string Entity => typeof(LocalityCode).Name;

        public LocalityCodeController(ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
        }

        /// <summary>
        /// The "1 = 1" lets every filter be appended as " and ..." no matter which filters are
        /// present.
        /// </summary>
        private const string _QueryLocalityCodes = "select * from LocalityCodes where 1 = 1 ";

        private static string SqlEscape(string value)
        {
            // Backslashes are doubled before quotes are, so a'b becomes a''b and a\b becomes a\\b
            // inside the quoted literal.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public SmartResponse Get(string LocalityID = "", string countryID = "", string LocalityName = "", DateTime? sinceDate = null)
        {
            List<LocalityCode> LocalityCodes = new List<LocalityCode>();

            try
            {
                StringBuilder whereClause = new StringBuilder(_QueryLocalityCodes);
                if (!string.IsNullOrEmpty(LocalityID))
                {
                    // Empty or null filter values are skipped, so calling Get with no arguments
                    // selects every row.
                    whereClause.Append(" and LocalityID = '" + SqlEscape(LocalityID) + "'");
                }
                if (!string.IsNullOrEmpty(countryID))
                {
                    whereClause.Append(" and CountryID = '" + SqlEscape(countryID) + "'");
                }
                if (!string.IsNullOrEmpty(LocalityName))
                {
                    whereClause.Append(" and LocalityName = '" + SqlEscape(LocalityName) + "'");
                }
                if (sinceDate != null)
                {
                    // Only the date part is written, so the bound starts at midnight of that day
                    // and rows changed earlier that same day are included.
                    whereClause.Append($" and {nameof(LocalityCode.DtAlt)} >= '{sinceDate.Value:yyyy-MM-dd}'");
                }

                using (var results = SQLUtility.GetDataTable(whereClause.ToString()))
                {
                    // Field<long> and Field<DateTime> throw on a NULL or a differently typed
                    // column, and that exception lands in the catch below.
                    results.Rows.Cast<DataRow>().ToList().ForEach(fe =>
                    {
                        LocalityCodes.Add(new LocalityCode
                        {                           
                            LocalityID = fe.Field<long>("LocalityID"),
                            CountryID = fe.Field<string>("CountryID"),
                            LocalityName = fe.Field<string>("LocalityName"),
                            DtAlt = fe.Field<DateTime>("DtAlt")
                        });
                    });
                }

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = LocalityCodes
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().GetFailed(Entity, string.Empty, ex.Message);
            }
        }

        public static List<LocalityCode> Changes(ISmartApp smartApp, DateTime SinceDate)
        {
            List<LocalityCode> LocalityCodes = new List<LocalityCode>();

            var result = new LocalityCodeController(smartApp).Get(sinceDate: SinceDate);

            // When Get fails, the empty list created above is returned instead of null.
            if (result.Status == HttpStatusCode.OK)
                LocalityCodes = result.Data as List<LocalityCode>;

            return LocalityCodes;
        }

    }
}
