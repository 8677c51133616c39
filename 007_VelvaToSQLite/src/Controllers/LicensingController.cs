/*
 * Decides whether the running app may work under its licence. It keeps the key and the last
 * licence data in the SQLite settings table, with the app name in key1 and the Global key name in
 * key2. Init runs the full check: the stored key, then the server's licence, then the product
 * check, then storing the fetched data, falling back to the stored data when the server gives
 * nothing. Verify serves the licence dialog and checks a typed key the same way without storing
 * anything. Any failed check in Init goes through DefaultError, which clears IsValidLicense, and
 * Init then copies that flag onto the app.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Localization;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLite.Interfaces;
using VelvaTo.SQLite.Utilities;
using LicenseUtility = VelvaTo.SQLServer.Utilities.LicenseUtility;

namespace VelvaTo.SQLite.Controllers
{
    /// <summary>
    /// Checks the app's licence against the licence server and keeps the key and the last licence
    /// data in the settings table, per app name.
    /// </summary>
    public class LicensingController : ILicensing<License>
    {
        private const string Url = "[SERVER]";
        private readonly ISmartApp _smartApp;

        public LicensingController(ISmartApp smartApp, bool canShowMessages = true)
        {
            _smartApp = smartApp;
            CanShowMessages = canShowMessages;
        }

        /// <summary>
        /// Starts true, and only DefaultError sets it to false. So when Init skips the check
        /// (validation off, config invalid or showDialog false), the app is marked valid, unless an
        /// earlier failure on this instance already cleared it.
        /// </summary>
        public bool IsValidLicense { get; set; } = true;
        public bool CanShowMessages { get; set; }

        public void Init(bool showDialog = true, bool countCheckAttempts = false)
        {
            // First throws when no licence settings entry has this app name, compared ignoring
            // case. showDialog below only gates the check; this method opens no dialog.
            var licenseSettings = LicenseUtility.LicenseSettings.First(x => x.AppName.Equals(_smartApp._appName, StringComparison.OrdinalIgnoreCase));

            if (licenseSettings.ValidateLicense && _smartApp.IsValidConfig && showDialog)
            {
                var appName = _smartApp._appName;
                var key = GetLocalLicenseKey(appName);
                // Without a stored key the server is not asked and the check fails, even when
                // stored licence data is active.
                var valid = key != null;
                if (valid)
                {
                    _smartApp.License = GetRemote(appName, key, _smartApp._fiscalNumber);
                    // An ErrorCode of -1 counts as no answer, like null: the product is not
                    // checked and nothing is stored.
                    if (_smartApp.License != null && _smartApp.License.ErrorCode != -1)
                    {
                        valid = VerifyProject(appName, _smartApp.License.Productname, Convert.ToInt32(_smartApp.License.ProductID));
                        // The fetched data is stored even when the product check fails, so later
                        // runs that get no answer fall back to the latest server data.
                        SetLocalLicenseData(appName, _smartApp.License);
                    }
                }

                // Without an answer from the server, the licence last stored for this app is used.
                if (_smartApp.License == null || _smartApp.License.ErrorCode == -1)
                    _smartApp.License = GetLocalLicenseData(appName);

                // Example: a stored key and a server answer with Status "Active", but a product
                // name and id this app does not allow, gives valid false, so DefaultError gets the
                // licence as JSON. With no answer at all, stored data with Status "active" passes,
                // since valid stays true from the stored key.
                if (!valid || !VerifyLocalLicense(_smartApp.License))
                    DefaultError(_smartApp.License != null ? JsonConvert.SerializeObject(_smartApp.License) : string.Empty);
            }

            _smartApp.IsValidLicense = IsValidLicense;
        }

        public License GetLocalLicenseData()
        {
            return GetLocalLicenseData(_smartApp._appName);
        }

        public License GetLocalLicenseData(string appName)
        {
            var data = GetLocalValue(appName, Global.Key2LicenseData);
            if (data == null) return null;
            // Stored data is Base64 of UTF-8 JSON, the reverse of SetLocalLicenseData; no stored
            // row gives null.
            return JsonConvert.DeserializeObject<License>(Encoding.UTF8.GetString(Convert.FromBase64String(data)), Core.Converters.Converter.Settings);
        }

        public string GetLocalLicenseKey(string appName)
        {
            return GetLocalValue(appName, Global.Key2LicenseKey);
        }

        public void SetLocalLicenseKey(string appName, string licenseKey)
        {
            SetLocalValue(appName, Global.Key2LicenseKey, licenseKey);
        }

        public void SetLocalLicenseData(string appName, License license)
        {
            SetLocalValue(appName, Global.Key2LicenseData, Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(license))));
        }

        /// <summary>
        /// Gives (true, empty) only when the server answers, the status is active and the product
        /// fits the app. An inactive status gives false with a message naming the status, key and
        /// fiscal number. No answer, a product that does not fit, or an exception (logged) gives
        /// false with an empty message.
        /// </summary>
        public Tuple<bool, string> Verify(string appName, string key)
        {
            try
            {
                var license = GetRemote(appName, key, _smartApp._fiscalNumber);
                if (license != null)
                {
                    if (!VerifyLocalLicense(license))
                        return Tuple.Create(false, "Invalid status " + license.Status + " for licence " + key + " and fiscal number " + _smartApp._fiscalNumber);

                    return Tuple.Create(VerifyProject(appName, license.Productname, Convert.ToInt32(license.ProductID)), string.Empty);
                }
            }
            catch (Exception ex)
            {
                _smartApp.Logger.Error(ex);
            }

            return Tuple.Create(false, string.Empty);
        }

        public bool VerifyLocalLicense(License license)
        {
            // Status must equal "active" ignoring case; a null licence or a null status fails.
            return license != null && "active".Equals(license.Status, StringComparison.OrdinalIgnoreCase);
        }

        public License GetRemote(string appName, string key, string fiscalNumber)
        {
            // Authentication posts an empty body, and only the returned token is used; no token
            // gives null.
            HTTPUtility.EXECUTE<LicenseToken>(Url + "authenticate", string.Empty, "POST", string.Empty, new Dictionary<string, string>(), out LicenseToken licenseToken, out string _, out string _, string.Empty, "application/json");
            if (licenseToken == null) return null;

            var headers = new Dictionary<string, string> { { "X-Authorization", "Bearer " + licenseToken.Token } };
            var response = HTTPUtility.EXECUTE(Url + "GetLicense", "Key=" + key + "&AppHash=" + LicenseUtility.GetSecretKey(appName) + "&FiscalCode=" + fiscalNumber, "POST", string.Empty, headers, out string code1, out string code2, string.Empty, "application/json");
            // A non-blank value in either out string of the licence call counts as failure and
            // gives null.
            if (!string.IsNullOrWhiteSpace(code1) || !string.IsNullOrWhiteSpace(code2)) return null;

            // The answer is decrypted with the same per-app secret key that was sent, parsed as
            // JSON and read into a License. Failures here throw to the caller; Verify catches and
            // logs them.
            return JsonConvert.DeserializeObject<License>(JToken.Parse(CryptoUtility.Decrypt(response, LicenseUtility.GetSecretKey(appName))).ToString());
        }

        private void DefaultError(string message)
        {
            IsValidLicense = false;
            // Example: with an empty message the text is the verify-addon phrase, the app name and
            // the licence word joined by spaces, with no colon part.
            var option = Global.InfoVerifyLicenseAddon + " " + _smartApp._appName + " " + Global.InfoLicense + (string.IsNullOrEmpty(message) ? string.Empty : ": " + message);
            _smartApp.Logger.Error(option);

            // The error is always logged. A message box appears only when the licence settings
            // mark the app as EXE and messages are allowed.
            if (_smartApp.LicenseSettings.EXE && CanShowMessages)
                MessageBox.Show(option, _smartApp._appName, MessageBoxButtons.OK);
        }

        private static bool VerifyProject(string appName, string productName, int productId)
        {
            var allowedIds = LicenseUtility.GetLicenseIds(appName).ToList();
            // A first allowed id other than 0 lets a matching product id count as well as a
            // matching name. An empty list (FirstOrDefault gives 0) or a list starting with 0
            // accepts only an exact, case-sensitive name. Example: ids [7, 9] accept product 9
            // named "Other", while ids [0, 9] reject it.
            if (allowedIds.FirstOrDefault() != 0)
                return productName == appName || allowedIds.Contains(productId);

            return productName == appName;
        }

        private string GetLocalValue(string appName, string key2)
        {
            // Parameterized on app name and key2; no row gives null, which Init reads as no stored
            // key.
            return new SQLUtility(_smartApp).ExecuteCommandScalar("SELECT value FROM settings WHERE key1 = @key1 AND key2 = @key2", new IDbDataParameter[]
            {
                new SQLiteParameter("@key1", DbType.String) { Value = appName },
                new SQLiteParameter("@key2", DbType.String) { Value = key2 },
            })?.ToString();
        }

        private void SetLocalValue(string appName, string key2, string value)
        {
            // Inserts, or on a clash of the UNIQUE (key1, key2) pair replaces the value, so each
            // app keeps one value per key2.
            new SQLUtility(_smartApp).ExecuteCommandCommandWithAffectedRows("INSERT INTO settings (key1, key2, value) VALUES (@key1, @key2, @value) ON CONFLICT (key1, key2) DO UPDATE SET value = excluded.value;", 15,
                new SQLiteParameter("@key1", DbType.String) { Value = appName },
                new SQLiteParameter("@key2", DbType.String) { Value = key2 },
                new SQLiteParameter("@value", DbType.String) { Value = value });
        }
    }
}
