/*
 * Checks the running app's licence and talks to a remote licence server. Init gathers the licence
 * settings for the app and its compatible apps. Each setting is either matched against Sage
 * company modules or sent through the JaldaZo check. That check reads a key from ConfGeneric or
 * the INI value, fetches the licence through the subclass's GetRemote, and caches the result
 * Base64-encoded in ConfGeneric, falling back to that cache when the server gives nothing.
 * Failures lower IsValidLicense, which Init copies to SmartApp. A separate async path gets a token
 * with Basic auth, then posts a licence payload with it as Bearer.
 */
using CustomDataGridView;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Newtonsoft.Json;

using VelvaTo.Core.Constants;
using VelvaTo.Core.Converters;
using VelvaTo.Core.Enums;
using VelvaTo.Core.Localization;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using VelvaTo.XD.Utilities;

using stdole;
using System.Windows.Forms;

using VelvaTo.XD.Views;

using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Reflection;
using System.Net.Sockets;


namespace VelvaTo.XD.Controllers.Base
{
    using Global = VelvaTo.Core.Localization.Global;
    public abstract partial class LicensingControllerBase : ILicensing<License>, VelvaTo.Core.Interfaces.ILicensing<License>
    {
        /// <summary>
        /// Relative endpoint names joined to Url with a slash, e.g. a Url of X gives X/auth.php and
        /// X/lics.php.
        /// </summary>
        private const string AuthUrl = "auth.php";
        private const string LicenseUrl = "lics.php";

        /// <summary>
        /// Counts failed checks when InvalidJaldaZoLicense runs in counting mode; once it reaches
        /// MaxLicenseCheckAttempts the licence is marked invalid. It lives for the life of this
        /// instance and is not reset here.
        /// </summary>
        int _licenseCheckAttempts = 0;
        const int MaxLicenseCheckAttempts = 100;

        /// <summary>
        /// Supplied by subclasses: fetches the licence for an app, key and fiscal number.
        /// GetJaldaZo treats both null and ErrorCode -1 as no answer; the other callers here test
        /// only for null.
        /// </summary>
        public abstract License GetRemote(string appName, string key, string fiscalNumber);

        public abstract License SetRemoteNotes(string appName, string key, string fiscalNumber, string notes);

        /// <summary>
        /// Source of the app name, fiscal number, INI licence key, logger and the License list that
        /// the checks append to.
        /// </summary>
        public ISmartApp SmartApp { get; set; }

        /// <summary>url jwt auth</summary>
        protected string Url { get; set; }

        ///<summary>Confgeneric.Key2 licenca</summary>>
        public string Key2LicenseKey { get; } = "LicenseKey";

        /// <summary>Confgeneric.Key2 licenca json compactado</summary>>
        public string Key2LicenseData { get; } = "License";

        /// <summary>Licenca valida</summary>
        public bool IsValidLicense { get; set; } = true;

        /// <summary>
        /// Together with SmartApp.LicenseSettings.EXE, decides whether a failed JaldaZo check may
        /// open the licence dialog or the invalid-licence message box instead of only logging.
        /// </summary>
        public bool CanShowMessages { get; set; } = true;

        /// <summary>
        /// Url is the base address for the token and licence endpoints; pass canShowMessages false
        /// to suppress the JaldaZo licence dialog and the invalid-licence message box.
        /// </summary>
        protected LicensingControllerBase(ISmartApp smartApp, string url, bool canShowMessages = true)
        {
            SmartApp = smartApp;
            this.CanShowMessages = canShowMessages;
            this.Url = url;
        }

        public License GetLocalLicenseData() => GetLocalLicenseData(SmartApp._appName);

        /// <summary>
        /// Reads the cached licence row that SetLocalLicenseData writes (Key1 = app name, Key2 =
        /// License) and returns null when no row comes back.
        /// </summary>
        public License GetLocalLicenseData(string appName)
        {
            var result = SQLUtility.ExecuteCommandScalar("select SettingValue from ConfGeneric where Key1 = '" + EscapeSqlValue(appName) + "' and Key2 = '" + this.Key2LicenseData + "';");

            if (result != null)
            {
                // The stored value is Base64 of the licence JSON. A value that isn't valid Base64
                // makes Convert.FromBase64String throw FormatException, and nothing here catches
                // it.
                var objString = Encoding.UTF8.GetString(Convert.FromBase64String(result.ToString()));

                return JsonConvert.DeserializeObject<License>(objString, Converter.Settings);
            }

            return null;
        }

        /// <summary>
        /// Lookup order is the ConfGeneric row under Key2 LicenseKey, then SmartApp._licenseKey.
        /// Empty results are turned into null so callers need only a null test.
        /// </summary>
        public string GetLocalLicenseKey(string appName)
        {
            var result = SQLUtility.ExecuteCommandScalar("select SettingValue from ConfGeneric where Key1 = '" + EscapeSqlValue(appName) + "' and Key2 = '" + this.Key2LicenseKey + "';");

            var key = result?.ToString();

            // Fall back to the value loaded from the INI file when no Confgeneric row exists.
            if (string.IsNullOrEmpty(key))
            {
                key = SmartApp._licenseKey;
            }

            if (!string.IsNullOrEmpty(key))
            {
                return key;
            }

            return null;
        }

        /// <summary>
        /// Grants a licence from the company's modules instead of the server. The first name in
        /// moduleNames, in the caller's order, that matches any module ignoring case becomes the
        /// key of an ACTIVE licence. Example: moduleNames [A, B] with modules [b, c] gives key B.
        /// With no match it only shows a box listing both sides and leaves IsValidLicense
        /// unchanged.
        /// </summary>
        public void GetSage(List<string> moduleNames)
        {
            var modules = new LicenseUtility(SmartApp).GetCompanyModulesList(null);

            var intersectList = moduleNames.Where(moduleName => modules.Any(m => string.Equals(moduleName, m, StringComparison.CurrentCultureIgnoreCase))).ToList();

            if (intersectList.Any())
            {
                var key = intersectList.FirstOrDefault();

                SmartApp.License.Add(new License
                {
                    Key = key,
                    Status = "ACTIVE",
                });
            }
            else
            {
                var stringModels = string.Join(", ", moduleNames);

                MessageBox.Show($"{Global.InfoTheModel} {stringModels} {Global.InfoNotExistOnLicense} {string.Join(",", modules)}", SmartApp._appName, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Ends with the licence added to SmartApp.License when one came from the server or the
        /// cache. IsValidLicense is set false when no licence is found or the one found is not
        /// ACTIVE.
        /// </summary>
        public void GetJaldaZo(bool countCheckAttemps = false)
        {
            //OBTER A LICENCA DA BASE DE DADOS LOCAL
            var licenseKey = GetLocalLicenseKey(SmartApp._appName);

            License license = null;

            // No key: ask for one through the dialog when interactive, otherwise report invalid at
            // once. license stays null here, so the cache fallback below still runs.
            if (licenseKey == null)
            {
                SmartApp.Logger.Warn("No JaldaZo license key found for " + SmartApp._appName +
                    " (ConfGeneric Key2 = '" + this.Key2LicenseKey + "' or INI LicenseKey)");
                if (SmartApp.LicenseSettings.EXE && CanShowMessages)
                {
                    this.SetJaldaZo();
                }
                else
                {
                    InvalidJaldaZoLicense(string.Empty);
                }
            }

            //OBTER A LICENCA DA BASE DE DADOS DO JALDAZO
            if (licenseKey != null)
            {
                license = GetRemote(SmartApp._appName, licenseKey, SmartApp._fiscalNumber);

                if (license == null)
                {
                    SmartApp.Logger.Warn("JaldaZo license server returned no license for " + SmartApp._appName +
                        ". Falling back to the locally stored license");
                }

                // An ErrorCode of -1 marks a server answer that is not a usable licence; such
                // answers skip validation and caching and go to the cache fallback. A usable
                // answer fails when its status isn't ACTIVE (any case) or ValidateLicenseNameID
                // rejects its product name and ID.
                if (license != null && license.ErrorCode != -1)
                {
                    //valida o nome da licenca
                    if (!string.Equals(license.Status, "ACTIVE", StringComparison.OrdinalIgnoreCase) ||
                        !this.ValidateLicenseNameID(SmartApp._appName, license.Productname, Convert.ToInt32(license.ProductID)))
                    {
                        SmartApp.Logger.Info($"EXE: {SmartApp.LicenseSettings.EXE}. CanShowMessages: {CanShowMessages}. Showing license dialog at {this.GetType().Name}.{MethodBase.GetCurrentMethod().Name}");
                        //DEVE-SE MOSTRAR O DIALOGO SE ESTIVER A CORRER NO EXECUTAVEL
                        if (SmartApp.LicenseSettings.EXE && CanShowMessages)
                        {
                            // The dialog's result is not read; the checks below still use the
                            // licence fetched before the dialog opened.
                            this.SetJaldaZo();
                        }
                        else
                        {
                            InvalidJaldaZoLicense(JsonConvert.SerializeObject(license));
                        }
                    }
                    // The server answer is cached even when it failed the check above, so the
                    // cache holds the latest usable server reply.
                    this.SetLocalLicenseData(SmartApp._appName, license);
                }
            }

            //SE A LICENCA FOR NULL OBTEM DA BASE DE DADOS LOCAL. (CASO EXISTA)
            if (license == null || license.ErrorCode == -1)
            {
                // Cache fallback, also reached when no key was found; the result may still be null
                // if nothing was ever cached.
                license = GetLocalLicenseData();
            }

            if (license != null)
            {
                SmartApp.License.Add(license);
            }

            // Final gate: a missing or non-ACTIVE licence, whether it came from the server or the
            // cache, marks the instance invalid and is reported.
            if (license == null || !string.Equals(license.Status, "ACTIVE", StringComparison.OrdinalIgnoreCase))
            {
                var licenseJson = license != null ? JsonConvert.SerializeObject(license) : "none";
                SmartApp.Logger.Error("No active JaldaZo license for " + SmartApp._appName +
                    ". License: " + licenseJson);
                IsValidLicense = false;

                InvalidJaldaZoLicense(license != null ? JsonConvert.SerializeObject(license) : string.Empty);
            }
        }

        /// <summary>
        /// Each setting from GetLicensesToSearch is checked only when its ValidateLicense flag is
        /// set and SmartApp.IsValidConfig holds; a skipped setting leaves IsValidLicense as it was.
        /// After all checks the project row is ensured and the result is copied to SmartApp.
        /// </summary>
        public void Init(bool showJaldaZoLicenseDialog = true, bool countCheckAttemps = false)
        {
            var licensesToSearch = GetLicensesToSearch();

            licensesToSearch.ForEach(fe =>
            {
                if (fe.ValidateLicense && SmartApp.IsValidConfig)
                {
                    if (fe.SageLicensing)
                    {
                        if (!string.IsNullOrEmpty(fe.ModuleName))
                            GetSage(fe.ModuleName);
                        else
                            GetSage(fe.ModuleNames);
                    }
                    else
                    {
                        GetJaldaZo(countCheckAttemps);
                    }
                }
            });

            SetLocalProject(SmartApp._appName);

            SmartApp.IsValidLicense = this.IsValidLicense;
        }


        /// <summary>
        /// Starts with the setting whose AppName equals the running app, ignoring case, then adds
        /// each listed compatible app that has its own setting; unknown names are skipped. First
        /// throws InvalidOperationException when the running app has no setting. Example: app A
        /// listing [B, C], with only B known, gives [A, B].
        /// </summary>
        private List<LicenseSettings> GetLicensesToSearch()
        {
            var licenseListToSearch = new List<LicenseSettings>();

            var compatibleLicense = LicenseUtility.LicenseSettings.First(x => x.AppName.Equals(SmartApp._appName, StringComparison.OrdinalIgnoreCase));
            licenseListToSearch.Add(compatibleLicense);

            compatibleLicense.CompatibleAppNames?.ForEach(appName =>
            {
                compatibleLicense = LicenseUtility.LicenseSettings.FirstOrDefault(x => x.AppName.Equals(appName, StringComparison.OrdinalIgnoreCase));

                if (compatibleLicense != null)
                {
                    licenseListToSearch.Add(compatibleLicense);
                }
            });

            return licenseListToSearch;
        }

        /// <summary>
        /// Checks a given key against the server only. It returns true only when the server sends a
        /// licence that is ACTIVE and passes ValidateLicenseNameID. A null answer logs the
        /// empty-licence text and returns false. Neither IsValidLicense nor the cache is touched.
        /// </summary>
        public bool IsValidJaldaZoLicense(string key)
        {
            var result = true;
            License license = GetRemote(SmartApp._appName, key, SmartApp._fiscalNumber);

            if (license != null)
            {
                if (!license.Status.Equals("ACTIVE", StringComparison.OrdinalIgnoreCase) ||
                    !this.ValidateLicenseNameID(SmartApp._appName, license.Productname, Convert.ToInt32(license.ProductID)))
                {
                    result = false;
                    SmartApp.Logger.Error(Global.InfoLicenseNotValid + ". AppName: " + SmartApp._appName + ". Key: " + key + ". Status: " + license.Status);
                }
            }
            else
            {
                SmartApp.Logger.Error(Global.InfoEmptyLicense ?? "");
                result = false;
            }

            return result;
        }


        /// <summary>
        /// Upsert of the cached licence as Base64 of its JSON under Key2 License. The Base64
        /// alphabet contains no quote or backslash, so only the app name needs escaping. When the
        /// insert hits an existing unique key, the existing row's columns are overwritten with the
        /// new values instead of a row being added.
        /// </summary>
        public void SetLocalLicenseData(string appName, License license)
        {
            new SQLUtility(SmartApp).ExecuteCommand($@"INSERT INTO ConfGeneric (Key1, Key2, SettingValue, ExportToBranch, ExportToStore, ExportToHeadOffice, WorkstationID, SessionID, UserAlt, DtAlt, HrAlt)
                VALUES ('{EscapeSqlValue(appName)}', '{this.Key2LicenseData}', '{Convert.ToBase64String(Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(license)))}', 0, 0, 0, 1, 1, 1, NOW(), 0)
                ON DUPLICATE KEY UPDATE
                    SettingValue = VALUES(SettingValue),
                    ExportToBranch = VALUES(ExportToBranch),
                    ExportToStore = VALUES(ExportToStore),
                    ExportToHeadOffice = VALUES(ExportToHeadOffice),
                    WorkstationID = VALUES(WorkstationID),
                    SessionID = VALUES(SessionID),
                    UserAlt = VALUES(UserAlt),
                    DtAlt = VALUES(DtAlt),
                    HrAlt = VALUES(HrAlt);
                ");
        }

        /// <summary>
        /// Same upsert for the raw key under Key2 LicenseKey; GetLocalLicenseKey reads this row
        /// before falling back to the INI value.
        /// </summary>
        public void SetLocalLicenseKey(string appName, string licenseKey)
        {
            new SQLUtility(SmartApp).ExecuteCommand($@"INSERT INTO ConfGeneric (Key1, Key2, SettingValue, ExportToBranch, ExportToStore, ExportToHeadOffice, WorkstationID, SessionID, UserAlt, DtAlt, HrAlt)
                VALUES ('{EscapeSqlValue(appName)}', '{this.Key2LicenseKey}', '{EscapeSqlValue(licenseKey)}', 0, 0, 0, 1, 1, 1, NOW(), 0)
                ON DUPLICATE KEY UPDATE
                    SettingValue = VALUES(SettingValue),
                    ExportToBranch = VALUES(ExportToBranch),
                    ExportToStore = VALUES(ExportToStore),
                    ExportToHeadOffice = VALUES(ExportToHeadOffice),
                    WorkstationID = VALUES(WorkstationID),
                    SessionID = VALUES(SessionID),
                    UserAlt = VALUES(UserAlt),
                    DtAlt = VALUES(DtAlt),
                    HrAlt = VALUES(HrAlt);
                ");
        }

        /// <summary>
        /// Makes sure UX_SD_Projects has a row whose ID is the app's ID from
        /// LicenseUtility.GetAppID. An existing row is left as is, so calling this on every Init
        /// inserts at most once.
        /// </summary>
        public void SetLocalProject(string appName)
        {
            if (Convert.ToInt32(SQLUtility.ExecuteCommandScalar(string.Format("SELECT COUNT(ID) FROM UX_SD_Projects WHERE ID = {0}", LicenseUtility.GetAppID(appName)))) == 0)
            {
                new SQLUtility(SmartApp).ExecuteCommand(string.Format(@"
                    INSERT INTO UX_SD_Projects (ID, ProjectName)
                    VALUES
                    (
                        {0},
                        '{1}'
                    );", LicenseUtility.GetAppID(appName), EscapeSqlValue(appName)));
            }
        }

        /// <summary>
        /// Returns (passed, message). An inactive licence gives false with its status, the key and
        /// the fiscal number. An ACTIVE one gives the ValidateLicenseNameID result with an empty
        /// message. A null answer or any exception gives false with an empty message, and the
        /// exception is logged.
        /// </summary>
        public Tuple<bool, string> Verify(string appName, string key)
        {
            try
            {
                License license = GetRemote(appName, key, SmartApp._fiscalNumber);

                if (license != null)
                {
                    if (!license.Status
                            .Equals("ACTIVE", StringComparison.OrdinalIgnoreCase))
                        return Tuple.Create(false, "Message: " + license?.Status + ". Key: " + key + ". FiscalNumber: " + SmartApp._fiscalNumber);

                    return Tuple.Create(
                        this.ValidateLicenseNameID(appName, license.Productname, Convert.ToInt32(license.ProductID)),
                        string.Empty);
                }
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex);
            }

            return Tuple.Create(false, string.Empty);
        }

        /// <summary>
        /// Looks at status only, ignoring case; product name and ID are not compared here.
        /// </summary>
        public bool VerifyLocalLicense(License license)
        {
            if (license == null)
                return false;

            if (license.Status.Equals("ACTIVE", StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Has two modes. Without counting, which is how GetJaldaZo calls it, one call marks the
        /// licence invalid and shows the message when interactive. With counting, calls 1 to 99
        /// only log a warning, and the 100th and later calls mark it invalid; e.g. attempt 100/100
        /// sets IsValidLicense false.
        /// </summary>
        private void InvalidJaldaZoLicense(string licenseObject, bool countCheckAttemps = false)
        {

            if (countCheckAttemps)
            {
                _licenseCheckAttempts++;
            }

            // The licence JSON is appended only when given, so an empty string yields just the
            // generic sentence.
            var message = Global.InfoVerifyLicenseAddon + " " + SmartApp._appName + " " + Global.InfoLicense + (string.IsNullOrEmpty(licenseObject) ? string.Empty : ". " + Global.InfoLicense + ": " + licenseObject);

            if (countCheckAttemps)
                SmartApp.Logger.Error($"[Attempt {_licenseCheckAttempts}/{MaxLicenseCheckAttempts}] {message}");

            if (_licenseCheckAttempts >= MaxLicenseCheckAttempts || !countCheckAttemps)
            {
                IsValidLicense = false;

                if (countCheckAttemps)
                    SmartApp.Logger.Error("License marked as invalid after max attempts.");

                if (SmartApp.LicenseSettings.EXE && CanShowMessages)
                    MessageBox.Show(message, SmartApp._appName, MessageBoxButtons.OK);
            }
            else
            {
                // Just log, but do not disable or show dialog yet
                SmartApp.Logger.Warn($"License check failed, but max attempts not reached yet ({_licenseCheckAttempts}/{MaxLicenseCheckAttempts}).");
            }
        }

        /// <summary>
        /// Shows the licence view modally and disposes of it once it closes; returns how the dialog
        /// was closed.
        /// </summary>
        private DialogResult SetJaldaZo()
        {
            var result = DialogResult.OK;

            using (var licenseView = new LicenseView(true, SmartApp))
            {
                result = licenseView.ShowDialog();
            }

            return result;
        }

        public bool IsModuleActive(int id)
        {
            return true;
        }

        /// <summary>
        /// When LicenseUtility lists IDs for the app and the first is non-zero, a licence passes if
        /// its product name equals the app name or its ID is in the list. Otherwise, including when
        /// the list is empty, the name must equal the app name exactly, case included. Example: app
        /// X with IDs [5, 7] and licence Y accepts ID 7 and rejects ID 9.
        /// </summary>
        private bool ValidateLicenseNameID(string appName, string licenseName, int licenseID)
        {
            var internalIDs = LicenseUtility.GetLicenseIds(appName).ToList();

            if (internalIDs.FirstOrDefault() != 0)
            {
                if ((licenseName != appName) && (!internalIDs.Contains(licenseID)))
                {
                    return false;
                }
            }
            else
            {
                if (licenseName != appName)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Escapes text for a single-quoted MySQL literal by doubling backslashes and then single
        /// quotes; e.g. a\b'c becomes a\\b''c. Null stays null and concatenates as an empty
        /// literal.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Finds "token": ignoring case, then takes the text between the next two double quotes and
        /// trims it. Example: {"token": "abc"} gives abc. Returns null on blank input or when the
        /// key or either quote is missing.
        /// </summary>
        private string ExtractTokenFromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                // Find "token":
                int tokenIndex = json.IndexOf("\"token\":", StringComparison.OrdinalIgnoreCase);
                if (tokenIndex < 0)
                {
                    return null;
                }

                // Find the first quote after "token":
                int firstQuote = json.IndexOf('"', tokenIndex + "\"token\":".Length);
                if (firstQuote < 0)
                {
                    return null;
                }

                // Find the closing quote
                int secondQuote = json.IndexOf('"', firstQuote + 1);
                if (secondQuote < 0)
                {
                    return null;
                }

                // Extract the content between quotes
                string token = json.Substring(firstQuote + 1, secondQuote - firstQuote - 1).Trim();

                return token;
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex, $"ExtractTokenFromJson failed: {ex}");
                return null;
            }
        }

        /// <summary>
        /// A token request that throws no exception and returns an empty/unparseable body used
        /// to be completely silent; this works out why (a redirect, an HTML page) from the
        /// response the call already has in hand.
        /// </summary>
        private void LogUnexpectedTokenResponse(HttpResponseMessage response, string body)
        {
            var contentType = response.Content?.Headers?.ContentType?.ToString() ?? "(none)";
            var looksLikeJson = body != null && body.TrimStart().StartsWith("{");
            // Logs at most the first 500 characters of the body, followed by ... when cut.
            var snippet = string.IsNullOrEmpty(body) ? "(empty)" : body.Length > 500 ? body.Substring(0, 500) + "..." : body;

            SmartApp.Logger.Error(
                $"Token request to {response.RequestMessage?.RequestUri} returned no token. " +
                $"Status: {(int)response.StatusCode} {response.StatusCode}, Content-Type: {contentType}, " +
                $"Body ({(looksLikeJson ? "JSON" : "not JSON")}): {snippet}");
        }

        /// <summary>
        /// Posts with no body to Url/auth.php, sending username:password as UTF-8 Base64 in a Basic
        /// header. A non-success status does not throw, so the raw body is returned whatever the
        /// status. An empty string is returned when the request throws. Callers extract the token
        /// themselves.
        /// </summary>
        public async Task<string> RequestTokenAsync(string username, string password)
        {
            string result = string.Empty;

            SmartApp.Logger.Info("Starting RequestTokenAsync...");

            try
            {
                // Build the raw Base64 token
                string authToken = Convert.ToBase64String(
                    System.Text.Encoding.UTF8.GetBytes(username + ":" + password)
                );

                SmartApp.Logger.Info("Basic authentication token generated.");

                using (var client = new HttpClient())
                {
                    SmartApp.Logger.Info("HTTP client initialized for token request.");

                    // Configure headers to match PowerShell
                    client.DefaultRequestHeaders.Clear();
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authToken);
                    client.DefaultRequestHeaders.Accept.ParseAdd("*/*");
                    client.DefaultRequestHeaders.UserAgent.ParseAdd("JaldaZoLicClient/1.0");

                    SmartApp.Logger.Info($"Sending POST request to {Url}/{AuthUrl}...");

                    HttpResponseMessage response = await client.PostAsync($"{Url}/{AuthUrl}", null);

                    SmartApp.Logger.Info($"Response received with status code: {response.StatusCode}");

                    result = await response.Content.ReadAsStringAsync();

                    // The auth endpoint can return 200 with an HTML/redirect page instead of the
                    // token JSON (e.g. server login redirect) - without this it was logged as a
                    // blank line and the failure surfaced as a generic "license not found", in
                    // both the ICS filer and the configurator.
                    if (this.ExtractTokenFromJson(result) == null)
                    {
                        this.LogUnexpectedTokenResponse(response, result);
                    }

                    SmartApp.Logger.Info("Token request completed successfully.");
                    SmartApp.Logger.Info($"Token raw response length: {result?.Length ?? 0} characters");
                }
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex, $"RequestTokenAsync failed: {ex}");
            }

            return result;
        }


        /// <summary>
        /// Posts jsonPayload as UTF-8 application/json to Url/lics.php, with the token as Bearer.
        /// Like RequestTokenAsync, it returns the body for any status and an empty string on
        /// exception. The full response body is written to the log.
        /// </summary>
        public async Task<string> SendLicenseAsync(string bearerToken, string jsonPayload)
        {
            string result = string.Empty;

            SmartApp.Logger.Info("Starting SendLicenseAsync...");

            try
            {
                using (var client = new HttpClient())
                {
                    SmartApp.Logger.Info("HTTP client initialized for license request.");

                    // Configure headers to match PowerShell
                    client.DefaultRequestHeaders.Clear();
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
                    client.DefaultRequestHeaders.Accept.ParseAdd("*/*");
                    client.DefaultRequestHeaders.UserAgent.ParseAdd("JaldaZoLicClient/1.0");

                    // Prepare JSON payload
                    SmartApp.Logger.Info("Preparing JSON payload for license submission.");
                    SmartApp.Logger.Info($"Payload length: {jsonPayload?.Length ?? 0} characters");

                    var content = new StringContent(jsonPayload, System.Text.Encoding.UTF8, "application/json");

                    SmartApp.Logger.Info($"Sending POST request to {Url}/{LicenseUrl}...");

                    HttpResponseMessage response = await client.PostAsync($"{Url}/{LicenseUrl}", content);

                    SmartApp.Logger.Info($"Response received with status code: {response.StatusCode}");

                    result = await response.Content.ReadAsStringAsync();

                    SmartApp.Logger.Info("license request completed successfully.");
                    SmartApp.Logger.Info($"license raw response: {result}");
                }
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex, $"SendLicenseAsync failed: {ex}");
            }

            return result;
        }

        /// <summary>
        /// Chains the token request and the licence post. A missing token returns a fixed JSON
        /// error object with status error and empty data, so callers always get JSON back. Both
        /// calls catch their own errors; anything else is logged and rethrown.
        /// </summary>
        public async Task<string> CallAuthAndSendLicense(string authUser, string authPassword, string jsonPayload)
        {
            SmartApp.Logger.Info("Starting CallAuthAndSendLicense...");

            try
            {
                // Step 1: Request token
                SmartApp.Logger.Info("Requesting token...");
                string authJsonResponse = await RequestTokenAsync(authUser, authPassword);

                SmartApp.Logger.Info($"Auth raw response length: {authJsonResponse?.Length ?? 0} characters");

                // Step 2: Extract token from JSON
                string token = ExtractTokenFromJson(authJsonResponse);

                if (string.IsNullOrEmpty(token))
                {
                    SmartApp.Logger.Error("Token extraction failed. Cannot continue.");
                    return "{\"status\":\"error\",\"message\":\"Failed to extract token\",\"data\":[]}";
                }

                SmartApp.Logger.Info("Authentication token extracted.");

                // Step 3: Send license request with Bearer token
                SmartApp.Logger.Info("Sending license payload...");

                string licenseResponse = await SendLicenseAsync(token, jsonPayload);

                SmartApp.Logger.Info("License request completed.");
                SmartApp.Logger.Info($"License raw response: {licenseResponse}");

                return licenseResponse;
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex, $"CallAuthAndSendLicense failed: {ex}");
                throw;
            }
        }

        /// <summary>
        /// Explicit implementation for the Core interface, exposing the private list builder.
        /// </summary>
        List<LicenseSettings> VelvaTo.Core.Interfaces.ILicensing<License>.GetLicensesToSearch()
        {
            return GetLicensesToSearch();
        }
    }
}
