/*
 * Decides whether a country code belongs to region 1 of the UX_SD_Country_Region table, accepting
 * two- or three-letter ISO codes. CustomerHelper.GetCustomerZoneID calls it statically to choose
 * between its INT and OUT tax regions.
 */
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using VelvaTo.XD.Utilities;
using System;

namespace VelvaTo.XD.Helpers
{
    /// <summary>
    /// Party helper
    /// </summary>
    public class PartyHelper
    {
        private readonly ISmartApp SmartApp;

        public PartyHelper(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        #region Tax Exemption Reason
        /// <summary>
        /// Method to get a country in EU (European Union or customs union)
        /// </summary>
        public static string GetCountryIDInUE(string countryID)
        {
            // The table contain 3 and 2 letters iso code for countries
            string pais = string.Empty;

            if (string.IsNullOrWhiteSpace(countryID))
            {
                return pais;
            }

            // Both forms are tried because the table may hold either one. For example, " PT "
            // becomes iso2 "pt" and iso3 "prt", and the query matches either.
            string iso2 = countryID.Trim().ToLower();
            string iso3 = GetThreeLetterCountryID( countryID.Trim() ).ToLower();
            // Any character other than a letter, digit, '-' or '_' in either form returns empty
            // without a query, so only such codes reach the query text.
            if (!IsCountryCode(iso2) || !IsCountryCode(iso3))
            {
                return pais;
            }
            string commandText = "select CountryID from UX_SD_Country_Region where lower(CountryID) in ('" + iso2 + "', '" + iso3 + "') and UX_SD_RegionID = 1 limit 1";

            // With limit 1 at most one row comes back. Its CountryID is returned as stored, or
            // empty when no row matches.
            foreach (System.Data.DataRow row in VelvaTo.XD.Utilities.SQLUtility.GetDataTable(commandText).Rows)
            {
                pais = row["CountryID"].ToString();
            }
            return pais;
        }

        private static bool IsCountryCode(string value)
        {
            foreach (char c in value)
            {
                if (!char.IsLetterOrDigit(c) && c != '-' && c != '_')
                { return false; }
            }
            return true;
        }

        /// <summary>
        /// Only two-character input is converted through RegionInfo. Other lengths, and codes that
        /// RegionInfo rejects with ArgumentException, are returned unchanged.
        /// </summary>
        private static string GetThreeLetterCountryID(string countryID)
        {
            if (countryID.Length != 2)
            { return countryID; }

            try
            {
                return new System.Globalization.RegionInfo(countryID).ThreeLetterISORegionName;
            }
            catch (ArgumentException)
            {
                return countryID;
            }
        }
        #endregion Tax Exemption Reason

    }
}
