/*
 * Holds the static table of per-application license settings, plus helpers that look entries up by
 * application name, show the invalid-license prompt and list licensed module codes. The static
 * lookups compare names case-sensitively and return the first match, while FormUtility.Init
 * matches case-insensitively. Instance members rely on the ISmartApp passed to the constructor,
 * and its own LicenseSettings decide which prompts appear.
 */
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using XDPeople.Utils;

namespace VelvaTo.XD.Utilities
{
    public class LicenseUtility
    {
        private ISmartApp SmartApp;
        /// <summary>
        /// Kept for the instance members; the static table and the static lookups do not use it.
        /// </summary>
        public LicenseUtility(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        /// <summary>
        /// Most entries carry either a key prefix and secret key, or the alternative licensing flag
        /// with one or more module codes; a few carry neither or turn validation off. Each also
        /// gives a web API port, a numeric ID and service or executable flags. Paired variants of
        /// one product share the same ID and port. Because lookups take the first entry with a
        /// name, the order here decides which entry wins when a name repeats.
        /// </summary>
        public static List<LicenseSettings> LicenseSettings = new()
        {
            #region SmartShop
            new LicenseSettings()
            {
                // AppName is the key every helper here searches on, so changing it changes what
                // those lookups find for that application.
                AppName = "SmartShop",
                StartsWith = "SSHOP-",
                SecretKey = "<SECRET_KEY_1>",
                WebAPIPort = 5576,
                IsService = true,
                ID = 1
            },
            #endregion

            #region SelfCheckout
            new LicenseSettings()
            {
                AppName = "SelfCheckout",
                StartsWith = "SSC-",
                SecretKey = "<SECRET_KEY_1>",
                SageLicensing = true,
                ModuleName = "A",
                WebAPIPort = 5577,
                ID = 2
            },
            #endregion

            #region SmartWMS
            new LicenseSettings()
            {
                AppName = "SmartWMS",
                StartsWith = "SWM-",
                SecretKey = "<SECRET_KEY_2>",
                WebAPIPort = 5578,
                IsService = true,
                ID = 3
            },
            #endregion

            #region SmartShip
            new LicenseSettings()
            {
                AppName = "SmartShip",
                StartsWith = "SSHIP-",
                SecretKey = "<SECRET_KEY_3>",
                WebAPIPort = 5579,
                ID = 4
            },
            #endregion

            #region SmartEDI
            new LicenseSettings()
            {
                AppName = "SmartEDI",
                StartsWith = "SEDI-",
                SecretKey = "<SECRET_KEY_4>",
                WebAPIPort = 5580,
                IsService = true,
                ID = 5
            },
            #endregion

            #region GalroVan
            new LicenseSettings()
            {
                AppName = "GalroVan",
                StartsWith = "SAPI-",
                SecretKey = "<SECRET_KEY_5>",
                EXE = false,
                WebAPIPort = 5581,
                IsService = true,
                ID = 6,
                CompatibleAppNames = new List<string>{ "SmartCashlessSage" }
            },
            #endregion

            #region SmartCash
            new LicenseSettings()
            {
                AppName = "SmartCash",
                StartsWith = "SCASH-",
                SecretKey = "<SECRET_KEY_6>",
                WebAPIPort = 5582,
                ID = 7
            },
            #endregion

            #region SmartLabels
            new LicenseSettings()
            {
                AppName = "SmartLabels",
                StartsWith = "SLABELS-",
                SecretKey = "<SECRET_KEY_7>",
                WebAPIPort = 5583,
                ID = 8
            },
            #endregion

            #region SmartFabric
            new LicenseSettings()
            {
                AppName = "SmartFabric",
                StartsWith = "SFABRIC-",
                SecretKey = "<SECRET_KEY_8>",
                WebAPIPort = 5584,
                ID = 9
            },
            #endregion

            #region SmartScan
            new LicenseSettings()
            {
                AppName = "SmartScan",
                StartsWith = "SSCAN-",
                SecretKey = "<SECRET_KEY_9>",
                WebAPIPort = 5585,
                ID = 10
            },
            #endregion

            #region SmartTaxFree
            new LicenseSettings()
            {
                AppName = "SmartTaxFree",
                StartsWith = "STAXFREE-",
                SecretKey = "<SECRET_KEY_10>",
                WebAPIPort = 5586,
                ID = 11,
            },
            #endregion

            #region Unimark
            new LicenseSettings()
            {
                AppName = "Unimark",
                SageLicensing = true,
                ModuleName = "I0",
                WebAPIPort = 5587,
                ID = 12
            },
            #endregion

            #region SmartCS
            new LicenseSettings()
            {
                AppName = "SmartCS",
                SageLicensing = true,
                ModuleName = "A",
                WebAPIPort = 5588,
                IsService = true,
                ID = 13
            },
            #endregion

            #region SmartScale
            new LicenseSettings()
            {
                AppName = "SmartScale",
                SageLicensing = true,
                ModuleName = "A",
                WebAPIPort = 5589,
                IsService = true,
                ID = 14
            },
            #endregion

            #region SmartPay
            new LicenseSettings()
            {
                AppName = "SmartPay",
                StartsWith = "SPAY-",
                SecretKey = "<SECRET_KEY_1>",
                WebAPIPort = 5590,
                ID = 15,
            },
            new LicenseSettings()
            {
                AppName = "SmartPaySage",
                SageLicensing = true,
                ModuleName = "I9",
                WebAPIPort = 5590,
                ID = 15,
            },
            #endregion

            #region Sample
            new LicenseSettings()
            {
                AppName = "Sample",
                SageLicensing = true,
                ModuleName = "A",
                WebAPIPort = 5599
            },
            #endregion

            #region SmartSMS
            new LicenseSettings()
            {
                AppName = "SmartSMS",
                StartsWith = "SSMS-",
                SecretKey = "<SECRET_KEY_11>",
                WebAPIPort = 5591,
                IsService = true,
                ID = 16
            },
            #endregion

            #region SmartTools
            new LicenseSettings()
            {
                AppName = "SmartTools",
                StartsWith = "SSTL-",
                SecretKey = "<SECRET_KEY_12>",
                WebAPIPort = 5591,
                LicenseIDs = new int[] { 33 },
                ID = 17
            },
            #endregion

            #region SmartBUY
            new LicenseSettings()
            {
                AppName = "SmartBUY",
                StartsWith = "SBY-",
                SecretKey = "<SECRET_KEY_2>",
                WebAPIPort = 5593,
                ID = 18
            },
            #endregion

            #region SmartPRICE
            new LicenseSettings()
            {
                AppName = "SmartPRICE",
                StartsWith = "SPR-",
                SecretKey = "<SECRET_KEY_13>",
                WebAPIPort = 5594,
                ID = 19
            },
            new LicenseSettings()
            {
                AppName = "SmartPRICESage",
                SageLicensing = true,
                ModuleName = "IA",
                WebAPIPort = 5594,
                ID = 19
            },
            #endregion

            #region SmartShipSage
            new LicenseSettings()
            {
                AppName = "SmartShipSage",
                SageLicensing = true,
                ModuleNames = new List<string> { "IC", "IB" },
                WebAPIPort = 5579,
                ID = 4
            },
            #endregion

            #region SmartSettings
            new LicenseSettings()
            {
                AppName = "SmartSettings.WinSage",
                ValidateLicense = false
            },
            #endregion

            #region ICASH
            new LicenseSettings()
            {
                AppName = "ICASH",
                ValidateLicense = false
            },
            #endregion

            #region SmartEDISage
            new LicenseSettings()
            {
                AppName = "SmartEDISage",
                SageLicensing = true,
                ModuleNames = new List<string> { "IA" },
                WebAPIPort = 5580,
                ID = 5
            },
            #endregion

            #region SmartCashless
            new LicenseSettings()
            {
                AppName = "SmartCashless",
                StartsWith = "SCASH-",
                SecretKey = "<SECRET_KEY_6>",
                WebAPIPort = 5582,
                ID = 7
            },
            new()
            {
                AppName = "SmartCashlessSage",
                WebAPIPort = 5582,
                ID = 7
            },
            new()
            {
                AppName = "SmartNikiConnect",
                StartsWith = "SCASH-",
                SecretKey = "<SECRET_KEY_6>",
                WebAPIPort = 5582,
                ID = 7
            },
            new()
            {
                AppName = "SmartNikiConnect",
                SageLicensing = true,
                ModuleNames = new List<string> { "IA" },
                WebAPIPort = 5582,
                ID = 7
            }
            #endregion
        };

        public static string GetSecretKey(string appName)
        {
            // For an unknown name, FirstOrDefault returns null and the member access throws
            // NullReferenceException; GetAppID behaves the same way.
            return LicenseSettings.FirstOrDefault(x => x.AppName == appName).SecretKey;
        }

        public static int GetAppID(string appName)
        {
            return LicenseSettings.FirstOrDefault(x => x.AppName == appName).ID;
        }

        public static int[] GetLicenseIds(string appName)
        {
            // Falls back to a one-element array holding 0 when the name is unknown or the entry
            // sets no LicenseIDs; only one entry defines them, as {33}.
            return LicenseSettings.FirstOrDefault(x => x.AppName == appName)?.LicenseIDs ?? new int[1];
        }

        /// <summary>
        /// Despite its name it throws nothing. Executable apps first get a message box naming the
        /// app, and apps without the alternative licensing flag then get a modal LicenseView, so
        /// both can appear one after the other.
        /// </summary>
        public void ThrowInvalidLicenseMessage()
        {
            // Reads the app's own settings object, not the static table.
            if (SmartApp.LicenseSettings.EXE)
                MessageBox.Show(Core.Localization.Global.InfoNeedValidLicense + " " + SmartApp._appName, SmartApp._appName, MessageBoxButtons.OK);

            if (!SmartApp.LicenseSettings.SageLicensing)
            {
                var licenseView = new VelvaTo.XD.Views.LicenseView(true, SmartApp);
                // ShowDialog blocks the caller until the license view closes.
                licenseView.ShowDialog();
            }
        }

        /// <summary>
        /// Splits XDLicence.ModulesString on semicolons, dropping empty parts and trimming each
        /// code; a null string yields an empty list. Example: "A; IA;;IB" gives A, IA, IB, and
        /// excluding IA leaves A, IB.
        /// </summary>
        public List<string> GetCompanyModulesList(List<string>? modulesToExclude = null)
        {
            var modules = (XDLicence.ModulesString ?? string.Empty).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();

            // Except also removes duplicates, so repeated codes survive only when no exclusion
            // list is given.
            if (modulesToExclude != null)
                return modules.Except(modulesToExclude).ToList();

            return modules;
        }
    }
}
