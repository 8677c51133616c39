/*
 * Answers province-code queries by composing SQL against the ProvinceCodes table and materializing
 * the rows from SQLUtility.GetDataTable into ProvinceCode objects. Get adds an equality condition
 * for each non-empty argument, plus a DtAlt lower bound when a date is supplied. Changes calls Get
 * with the date alone and turns a failed response into an empty list.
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
    public class ProvinceCodeController
    {
        private ISmartApp SmartApp;
        private static string Entity => typeof(ProvinceCode).Name;

        public ProvinceCodeController(ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
        }

        /// <summary>
        /// The always-true "1 = 1" predicate means each optional condition can start with " and ".
        /// </summary>
        private const string _QueryProvinceCodes = "select * from ProvinceCodes where 1 = 1 ";

        private static string SqlEscape(string value)
        {
            // Each backslash becomes two and each single quote becomes two, in that order, so it's
            // becomes it''s once placed between quotes.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public SmartResponse Get(string provinceID = "", string countryID = "", string provinceName = "", DateTime? sinceDate = null)
        {
            List<ProvinceCode> ProvinceCodes = new List<ProvinceCode>();

            try
            {
                StringBuilder whereClause = new StringBuilder(_QueryProvinceCodes);
                // Arguments left at their empty defaults add no condition, so an argument-free
                // call returns the whole table.
                if (!string.IsNullOrEmpty(provinceID))
                {
                    whereClause.Append(" and ProvinceID = '" + SqlEscape(provinceID) + "'");
                }
                if (!string.IsNullOrEmpty(countryID))
                {
                    whereClause.Append(" and CountryID = '" + SqlEscape(countryID) + "'");
                }
                if (!string.IsNullOrEmpty(provinceName))
                {
                    whereClause.Append(" and ProvinceName = '" + SqlEscape(provinceName) + "'");
                }
                if (sinceDate != null)
                {
                    // Formatting with yyyy-MM-dd drops the time of day, so the comparison includes
                    // everything from the start of that calendar day.
                    whereClause.Append($" and {nameof(ProvinceCode.DtAlt)} >= '{sinceDate.Value:yyyy-MM-dd}'");
                }

                using (var results = SQLUtility.GetDataTable(whereClause.ToString()))
                {
                    // ProvinceID is read as a string here; a NULL DtAlt or a column of another
                    // type makes Field throw, and the catch turns that into GetFailed.
                    results.Rows.Cast<DataRow>().ToList().ForEach(fe =>
                    {
                        ProvinceCodes.Add(new ProvinceCode
                        {
                            
                            ProvinceID = fe.Field<string>("ProvinceID"),
                            CountryID = fe.Field<string>("CountryID"),
                            ProvinceName = fe.Field<string>("ProvinceName"),
                            DtAlt = fe.Field<DateTime>("DtAlt")
                        });
                    });
                }

                return new SmartResponse
                {
                    Status = HttpStatusCode.OK,
                    Data = ProvinceCodes
                };
            }
            catch (Exception ex)
            {
                return new SmartResponse().GetFailed(Entity, string.Empty, ex.Message);
            }
        }

        public static List<ProvinceCode> Changes(ISmartApp smartApp, DateTime SinceDate)
        {
            List<ProvinceCode> ProvinceCodes = new List<ProvinceCode>();

            var result = new ProvinceCodeController(smartApp).Get(sinceDate: SinceDate);

            // Only an OK response replaces the empty list, so callers never receive null from a
            // failed query.
            if (result.Status == HttpStatusCode.OK)
                ProvinceCodes = result.Data as List<ProvinceCode>;

            return ProvinceCodes;
        }

    }
}
