/*
 * Keeps one static table of per-application license settings and answers lookups against it:
 * secret keys, app IDs, license ID lists and the entry offered through the web API. A static
 * constructor fills the shared list once, and the static lookups scan it front to back, so list
 * order decides which of several entries with the same AppName is found. Most lookups take the
 * first match, while the license ID lookup gathers values from every entry with that name. The web
 * API lookup reads the license of the globally shared app, while the instance methods work through
 * the ISmartApp passed to the constructor. The invalid-license path reads that app's own settings
 * to choose between a message box, the license view, or both.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VelvaTo.Core.Localization;
using VelvaTo.Core.Models;
using VelvaTo.SQLServer.Interfaces;
using VelvaTo.SQLServer.Views;

#endregion

namespace VelvaTo.SQLServer.Utilities
{
    /// <summary>
    /// Static members need only the shared list, so they can be called without an instance; only
    /// the instance methods need an ISmartApp.
    /// </summary>
    public class LicenseUtility
    {
        /// <summary>
        /// These are compile-time constants, so their values are copied into any assembly that uses
        /// them, and changing one means recompiling those callers too.
        /// </summary>
        public const string _LicenseSmartShipSage = "SmartShipSage";
        public const string _LicenseSmartShip = "SmartShip";
        public const string _LicenseSmartCashlessSage = "SmartCashlessSage";
        public const string _LicenseGalroVan = "GalroVan";
        public const string _licenseSmartMCP = "SmartMCP";

        /// <summary>
        /// Supplies the LicenseSettings entry and _appName that ThrowInvalidLicenseMessage reads.
        /// It is set once in the constructor and never replaced.
        /// </summary>
        private readonly ISmartApp _smartApp;

        /// <summary>
        /// Public, static and mutable, so it is shared by every instance and every caller. Any code
        /// that reassigns or edits it changes what all later lookups see, including the order rules
        /// the static constructor sets up.
        /// </summary>
        public static List<LicenseSettings> LicenseSettings;

        /// <summary>
        /// The argument is stored without a null check, so a null app fails only later, when
        /// ThrowInvalidLicenseMessage reads its settings.
        /// </summary>
        public LicenseUtility(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        /// <summary>
        /// The runtime runs a static constructor once, before the first static member is read or
        /// the first instance is created, so LicenseSettings is filled before any lookup in this
        /// class uses it.
        /// </summary>
        static LicenseUtility()
        {
            // Order is significant. "SmartShipSage Desktop" resolves to the entry with ID 2, not
            // 13, and "GalroVanSage API v2" resolves to the entry carrying a SecretKey, not the
            // Sage module entry. Several IDs and WebAPIPorts recur (4, 7, 15, 19; port 5582 on
            // many entries), so neither ID nor port identifies a single entry. Entries that set
            // only AppName and ValidateLicense = false mark apps exempt from license validation;
            // an AppName that appears earlier in the list still resolves to that earlier entry.
            LicenseSettings = new List<LicenseSettings>
            {
                new LicenseSettings
                {
                    // StartsWith is the product-name prefix used to recognise a license. It can
                    // differ from AppName, as in "GalroVanKex API", whose prefix is "SmartRateShop
                    // API".
                    AppName = "GalroVan Desktop",
                    StartsWith = "GalroVan Desktop",
                    SecretKey = "YOUR_SECRET_KEY_1",
                    WebAPIPort = 5576,
                    IsService = true,
                    ID = 1,
                },
                new LicenseSettings
                {
                    AppName = "SmartShipSage Desktop",
                    StartsWith = "SmartShipSage Desktop",
                    SecretKey = "YOUR_SECRET_KEY_1",
                    SageLicensing = true,
                    ModuleName = "GalroVanSage Desktop",
                    ModuleNames = new List<string> { "GalroVanSage Desktop" },
                    WebAPIPort = 5577,
                    ID = 2
                },
                new LicenseSettings
                {
                    AppName = "SmartShipSage API",
                    LicenseIDs = new[] { 31 },
                    StartsWith = "GalroVan SageWMS",
                    SecretKey = "YOUR_SECRET_KEY_2",
                    WebAPIPort = 5578,
                    IsService = true,
                    IsAvailableInWebAPI = true,
                    ID = 3
                },
                new LicenseSettings
                {
                    AppName = "GalroVanFetch API v2",
                    StartsWith = "GalroVanFetch API v2",
                    SecretKey = "YOUR_SECRET_KEY_3",
                    WebAPIPort = 5579,
                    ID = 4,
                    CompatibleAppNames = new List<string> { "GalroVanFetch API v3" },
                    IsAvailableInWebAPI = true,
                    ApiEndpointPrefix = null
                },
                new LicenseSettings
                {
                    AppName = "SmartShip API",
                    StartsWith = "SmartShip API",
                    SecretKey = "YOUR_SECRET_KEY_4",
                    WebAPIPort = 5580,
                    IsService = true,
                    ID = 5,
                },

                new LicenseSettings
                {
                    AppName = "GalroVanFetch API v3",
                    StartsWith = "GalroVanFetch API v3",
                    SecretKey = "YOUR_SECRET_KEY_5",
                    EXE = false,
                    WebAPIPort = 5581,
                    IsService = true,
                    ID = 6,
                    CompatibleAppNames = new List<string> { "SmartCashless API v2", "GalroVanFetch API v2", "GalroVanSageConnector" },
                    IsAvailableInWebAPI = true,
                    ApiEndpointPrefix = null
                },
                new LicenseSettings
                {
                    AppName = "SmartCashless API",
                    StartsWith = "SmartCashless API",
                    SecretKey = "YOUR_SECRET_KEY_6",
                    WebAPIPort = 5582,
                    ID = 7
                },
                new LicenseSettings
                {
                    AppName = "GalroVanCart API",
                    StartsWith = "GalroVanCart API",
                    SecretKey = "YOUR_SECRET_KEY_7",
                    WebAPIPort = 5583,
                    ID = 8
                },
                new LicenseSettings
                {
                    AppName = "GalroVanKex API",
                    StartsWith = "SmartRateShop API",
                    SecretKey = "YOUR_SECRET_KEY_8",
                    WebAPIPort = 5584,
                    ID = 9
                },
                new LicenseSettings
                {
                    AppName = "Rate Shop WebApp",
                    StartsWith = "Rate Shop WebApp",
                    SecretKey = "YOUR_SECRET_KEY_9",
                    WebAPIPort = 5585,
                    ID = 10
                },
                new LicenseSettings
                {
                    AppName = "SmartCashless Desktop",
                    StartsWith = "SmartCashless Desktop",
                    SecretKey = "YOUR_SECRET_KEY_10",
                    WebAPIPort = 5586,
                    ID = 11
                },

                new LicenseSettings
                {
                    AppName = "GalroVanSage Desktop",
                    SageLicensing = true,
                    ModuleName = "GalroVanSage Desktop",
                    ModuleNames = new List<string> { "GalroVanSage Desktop" },
                    WebAPIPort = 5587,
                    ID = 12
                },
                new LicenseSettings
                {
                    AppName = "SmartShipSage Desktop",
                    SageLicensing = true,
                    ModuleName = "GalroVanSage Desktop",
                    ModuleNames = new List<string> { "GalroVanSage Desktop" },
                    WebAPIPort = 5588,
                    IsService = true,
                    ID = 13
                },
                new LicenseSettings
                {
                    AppName = "SmartShipSage API v2",
                    StartsWith = "SmartShipSage API v2",
                    SecretKey = "YOUR_SECRET_KEY_11",
                    WebAPIPort = 5589,
                    IsService = true,
                    ID = 14
                },
                new LicenseSettings
                {
                    AppName = "GalroVanSage API v2",
                    StartsWith = "GalroVanFetch API v3",
                    SecretKey = "YOUR_SECRET_KEY_1",
                    WebAPIPort = 5590,
                    ID = 15
                },
                new LicenseSettings
                {
                    AppName = "GalroVanSage API v2",
                    SageLicensing = true,
                    ModuleName = "GalroVanSage Desktop",
                    ModuleNames = new List<string> { "GalroVanSage Desktop" },
                    WebAPIPort = 5590,
                    ID = 15
                },
                new LicenseSettings
                {
                    AppName = "GalroVanSage API v1",
                    SageLicensing = true,
                    ModuleName = "GalroVanSage Desktop",
                    WebAPIPort = 5599
                },
                new LicenseSettings
                {
                    AppName = "GalroVanSage API v3",
                    StartsWith = "GalroVanSage API v3",
                    SecretKey = "YOUR_SECRET_KEY_12",
                    WebAPIPort = 5591,
                    IsService = true,
                    ID = 16
                },
                new LicenseSettings
                {
                    AppName = "GalroVanCloud v3",
                    LicenseIDs = new[] { 33 },
                    StartsWith = "GalroVanCloud v3",
                    SecretKey = "YOUR_SECRET_KEY_13",
                    WebAPIPort = 5591,
                    ID = 17
                },
                new LicenseSettings
                {
                    AppName = "SmartCashless API v2",
                    StartsWith = "SmartCashless API v2",
                    SecretKey = "YOUR_SECRET_KEY_2",
                    WebAPIPort = 5593,
                    ID = 18
                },
                new LicenseSettings
                {
                    AppName = "SmartCashless API v1",
                    StartsWith = "SmartCashless API v1",
                    SecretKey = "YOUR_SECRET_KEY_14",
                    WebAPIPort = 5594,
                    ID = 19
                },
                new LicenseSettings
                {
                    AppName = "SmartCashless API v1",
                    SageLicensing = true,
                    ModuleName = "GalroVanSage Desktop",
                    ModuleNames = new List<string> { "GalroVanSage Desktop" },
                    WebAPIPort = 5594,
                    ID = 19
                },
                new LicenseSettings
                {
                    AppName = "GalroVanSageConnector",
                    SageLicensing = true,
                    ModuleNames = new List<string> { "GalroVanSageConnector", "SmartCashless Desktop" },
                    WebAPIPort = 5579,
                    ID = 4,
                    CompatibleAppNames = new List<string> { "GalroVanFetch API v3" },
                    IsAvailableInWebAPI = true,
                    ApiEndpointPrefix = null
                },
                new LicenseSettings
                {
                    AppName = "GalroVanFetch API v2",
                    ValidateLicense = false
                },
                new LicenseSettings
                {
                    AppName = "GalroVanKex",
                    ValidateLicense = false
                },
                new LicenseSettings
                {
                    AppName = "GalroVanKex API",
                    SageLicensing = true,
                    ModuleNames = new List<string> { "SmartShipSage API v1" },
                    WebAPIPort = 5580,
                    ID = 5
                },
                new LicenseSettings
                {
                    AppName = "GalroVanSage API v1",
                    StartsWith = "SmartCashless API",
                    SecretKey = "YOUR_SECRET_KEY_6",
                    WebAPIPort = 5582,
                    ID = 7,
                    IsAvailableInWebAPI = true,
                    ApiEndpointPrefix = null
                },
                new LicenseSettings
                {
                    AppName = "SmartCashless API v2",
                    SageLicensing = true,
                    ModuleNames = new List<string> {"GalroVanSage API v1" },
                    WebAPIPort = 5582,
                    ID = 7,
                    CompatibleAppNames = new List<string> { "GalroVanFetch API v3" },
                    IsAvailableInWebAPI = true,
                    ApiEndpointPrefix = null
                },
                new LicenseSettings
                {
                    AppName = "SmartShipSage API v3",
                    SageLicensing = true,
                    ModuleNames = new List<string> { "SmartWMS API v3" },
                    WebAPIPort = 5582,
                    ID = 20
                },
                new LicenseSettings
                {
                     AppName = "Wizard",
                     StartsWith = "SmartCashless API",
                     SecretKey = "YOUR_SECRET_KEY_6",
                     WebAPIPort = 5582,
                     ID = 7,
                     ValidateLicense = false
                },
                 new LicenseSettings
                {
                     AppName = "SetupWizard",
                     SageLicensing = true,
                     ModuleNames = new List<string> { "SmartShipSage API v1" },
                     WebAPIPort = 5582,
                     ID = 7,
                     ValidateLicense = false
                },
                new LicenseSettings
                {
                    AppName = "SmartShipSage API",
                    LicenseIDs = new[] { 20 },
                    StartsWith = "GalroVanSageConnector",
                    SecretKey = "YOUR_SECRET_KEY_15",
                    WebAPIPort = 5578,
                    IsService = true,
                    ID = 3,
                    IsAvailableInWebAPI = true
                },
                new LicenseSettings
                {
                    AppName = "SmartShipSage API",
                    LicenseIDs = new[] { 29 },
                    StartsWith = "SmartCashless API v1",
                    SecretKey = "YOUR_SECRET_KEY_2",
                    WebAPIPort = 5578,
                    IsService = true,
                    ID = 3,
                    IsAvailableInWebAPI = true
                },
                new LicenseSettings
                {
                    AppName = "SmartShipSage API",
                    LicenseIDs = new[] { 30 },
                    StartsWith = "GalroVanSage API v2",
                    SecretKey = "YOUR_SECRET_KEY_16",
                    WebAPIPort = 5578,
                    IsService = true,
                    ID = 3,
                    IsAvailableInWebAPI = true
                },
                new LicenseSettings
                {
                    AppName = "SmartShipSage API",
                    LicenseIDs = new[] { 40 },
                    StartsWith = "SmartCashless Desktop",
                    SecretKey = "YOUR_SECRET_KEY_17",
                    WebAPIPort = 5578,
                    IsService = true,
                    ID = 3,
                    IsAvailableInWebAPI = true
                },
                new LicenseSettings
                {
                    AppName = "SmartProductionPlannerSage",
                    StartsWith = "SmartProdConnect v1",
                    SecretKey = "YOUR_SECRET_KEY_18",
                    WebAPIPort = 6060,
                    IsService = true,
                    ID = 21,
                    EXE = false
                },
                new LicenseSettings
                {
                    AppName = "tmg",
                    ValidateLicense = false,
                    ID = 22
                },
            };
        }

        /// <summary>
        /// Retrieves the secret key based on the provided application name.
        /// The licensing system can identify a product's secret key even if it doesn't match the application name,
        /// using the `CompatibleAppNames` in the settings.
        /// </summary>
        /// <param name="appName">The name of the application</param>
        /// <returns>The secret key if found, otherwise returns null.</returns>
        public static string GetSecretKey(string appName)
        {
            //The 'CompatibleAppNames' property can specify if multiple products should have the same licensing requirements
            var settings = LicenseSettings.FirstOrDefault(x => x.AppName == appName) ?? LicenseSettings.FirstOrDefault(x => x.CompatibleAppNames != null && x.CompatibleAppNames.Contains(appName));
            // Null when neither an AppName nor a CompatibleAppNames entry matches, and also when
            // the matched entry sets no SecretKey, as the Sage module entries do. An exact AppName
            // match always wins over a compatibility match, and among compatibility matches the
            // earliest entry wins. For "GalroVanFetch API v3", the exact entry with ID 6 is found
            // first.
            return settings?.SecretKey;
        }

        /// <summary>
        /// Returns a list of zero or one entries for the licensed product of the shared app, not of
        /// the app passed to the constructor.
        /// </summary>
        public static List<LicenseSettings> GetActiveWebApiLicenseSettings()
        {
            // The null-conditional yields null when no shared app exists, as well as when that app
            // has no license; both cases end in the same empty result.
            var subscriptionKey = Shared.SmartApp?.License;
            // With no license there is nothing to match, so callers get an empty list rather than
            // null and can iterate it directly.
            if (subscriptionKey == null)
                return new List<LicenseSettings>();

            // An entry matches when the licensed product name equals its AppName or begins with
            // it. A product named "GalroVanFetch API v3 Pro" matches "GalroVanFetch API v3". A
            // matching entry whose IsAvailableInWebAPI is false returns false here, so the scan
            // moves on to later entries instead of stopping. Productname must not be null, because
            // StartsWith is called on it.
            var licensing = LicenseSettings.FirstOrDefault(i =>
            {
              //if productname has the complete substring

              return i.AppName == subscriptionKey.Productname || subscriptionKey.Productname.StartsWith(i.AppName) ? i.IsAvailableInWebAPI : false;
            });

            // At most one entry is wrapped, so callers treat an empty list as no web API access.
            // Matching uses each entry's AppName, not its StartsWith value. For a product named
            // "SmartShipSage API v2", the entry with ID 3 appears earlier than ID 14 and is
            // available in the web API, so the ID 3 entry is returned.
            return licensing == null ? new List<LicenseSettings>() : new List<LicenseSettings> { licensing };
        }

        /// <summary>
        /// Looks up by exact AppName only. Unlike GetSecretKey, it does not fall back to
        /// CompatibleAppNames.
        /// </summary>
        public static int GetAppID(string appName)
        {
            // The == comparison is ordinal and case-sensitive, and only the first matching entry's
            // ID is used. The name must match some entry, because FirstOrDefault returns null when
            // none does, and reading ID on that null throws a NullReferenceException.
            return (from x in LicenseSettings
                    where x.AppName == appName
                    select x).FirstOrDefault().ID;
        }

        /// <summary>
        /// Unlike GetAppID, this gathers IDs from every entry sharing the AppName, not just the
        /// first.
        /// </summary>
        public static int[] GetLicenseIds(string appName)
        {
            // Entries with null LicenseIDs are filtered out before SelectMany, so it never
            // flattens a null array. Distinct keeps the first occurrence of each value in list
            // order, so "SmartShipSage API" yields 31, 20, 29, 30, 40 across its five entries.
            int[] ids = (from x in LicenseSettings
                         where x.AppName == appName && x.LicenseIDs != null
                         select x).SelectMany(x => x.LicenseIDs).Distinct().ToArray();

            // An unknown name and a name whose entries carry no LicenseIDs both arrive here.
            if (ids.Length == 0)
                return new int[1];

            // The array is built fresh on each call, so callers may change it without affecting
            // the settings table.
            return ids;
        }

        /// <summary>
        /// Modules of the company's Sage licence. A SQL Server database carries no Sage company
        /// licence, so no module is licensed here.
        /// </summary>
        public List<string> GetCompanyModulesList()
        {
            // A new list is returned on every call, so a caller that adds to it changes nothing
            // for other callers.
            return new List<string>();
        }

        /// <summary>
        /// Despite its name, this method shows UI and throws no exception, so the caller carries on
        /// once both dialogs are closed. The two checks are independent. With EXE set and
        /// SageLicensing off, the message box appears first and then the license view. With EXE off
        /// and SageLicensing on, nothing is shown.
        /// </summary>
        public void ThrowInvalidLicenseMessage()
        {
            // The message box is shown only for apps flagged as EXE. The entries for
            // "GalroVanFetch API v3" and "SmartProductionPlannerSage" set EXE to false. The result
            // of the box is not used, since OK is the only button.
            if (_smartApp.LicenseSettings.EXE)
            {
                // show license user interface
                DialogResult _result = MessageBox.Show(Global.InfoNeedValidLicense + Environment.NewLine + _smartApp._appName, _smartApp._appName, MessageBoxButtons.OK);
            }

            // Entries with SageLicensing set skip the license view, so those apps get at most the
            // message box.
            if (!_smartApp.LicenseSettings.SageLicensing)
            {
                // ShowDialog is modal and blocks this method until the user closes the view. The
                // form is created fresh on each call and receives the same ISmartApp this utility
                // holds.
                new LicenseView(true, _smartApp).ShowDialog();
            }
        }
    }
}
