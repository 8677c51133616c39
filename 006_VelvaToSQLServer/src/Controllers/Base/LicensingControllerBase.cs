/*
 * Checks an application's license against a SQL Server store and a remote service, and leaves the
 * outcome on the shared ISmartApp instance. Init looks up the app's LicenseSettings entry and
 * picks a path: a module-list check through LicenseUtility, or GetJaldaZo. GetJaldaZo reads a
 * stored key, asks the abstract GetRemote for a License and caches that answer in the database as
 * base64-encoded JSON. It falls back to the cached copy when the remote answer is missing or has
 * ErrorCode -1. Failures go through DefaultError, which can clear IsValidLicense and show a
 * message box; Init then copies IsValidLicense onto SmartApp. A separate two-step HTTP flow gets a
 * bearer token from Url and posts license JSON with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Api.Swagger;
using Newtonsoft.Json;
using VelvaTo.Core.Converters;
using VelvaTo.Core.Localization;
using VelvaTo.Core.Models;
using VelvaTo.SQLServer.Utilities;
using VelvaTo.SQLServer.Views;

namespace VelvaTo.SQLServer.Controllers.Base
{
    public abstract class LicensingControllerBase : Interfaces.ILicensing<License>, Core.Interfaces.ILicensing<License>
    {
        private const string PATH_FILE_PROJECT_INFO_XML_AUTH = "auth.php";
        private const string PATH_FILE_XML = "lics.php";

        /// <summary>
        /// Grows only when DefaultError is called with countTries set; at MAX_COUNT_TRIES such a
        /// call marks the license invalid.
        /// </summary>
        private int _countTries;
        private const int MAX_COUNT_TRIES = 100;
        private Interfaces.ISmartApp _smartApp;
        private string _url;

        /// <summary>
        /// Implemented by derived classes. Callers here treat null as "no license", and GetJaldaZo
        /// treats ErrorCode -1 as a failed fetch that falls back to the cached copy.
        /// </summary>
        public abstract License GetRemote(string appName, string key, string fiscalNumber);

        public abstract License SetRemoteNotes(string appName, string key, string fiscalNumber, string notes);

        /// <summary>
        /// Read from resources once per instance and placed into every query and command as the
        /// name of the stored key entry and the cached-data entry.
        /// </summary>
        private readonly string _key2LicenseKey = ResourceStrings.ReadString(53066);
        private readonly string _key2LicenseData = ResourceStrings.ReadString(53087);

        /// <summary>
        /// Starts true. Only DefaultError and GetJaldaZo set it to false, and no method here sets
        /// it back, so one failure lasts for the life of the instance.
        /// </summary>
        private bool _IsValidLicense = true;
        private bool _CanShowMessages = true;

        protected LicensingControllerBase(Interfaces.ISmartApp smartApp, string url, bool canShowMessages = true)
        {
            SmartApp = smartApp;
            CanShowMessages = canShowMessages;
            Url = url;
        }

        public Interfaces.ISmartApp SmartApp
        {
            get => _smartApp;
            set => _smartApp = value;
        }

        /// <summary>
        ///     Key that will be verified from DB
        /// </summary>
        public string Key2LicenseKey => _key2LicenseKey;

        /// <summary>
        ///     Data that will be verified from DB
        /// </summary>
        public string Key2LicenseData => _key2LicenseData;

        public bool IsValidLicense
        {
            get => _IsValidLicense;
            set => _IsValidLicense = value;
        }

        public bool CanShowMessages
        {
            get => _CanShowMessages;
            set => _CanShowMessages = value;
        }

        protected string Url
        {
            get => _url;
            set => _url = value;
        }

        /// <summary>
        /// Reads the cached license written by SetLocalLicenseData and reverses its encoding:
        /// base64 text, then UTF-8 bytes, then JSON deserialized with Converter.Settings. Returns
        /// null when the query yields no value. A stored value that is not base64 makes
        /// Convert.FromBase64String throw.
        /// </summary>
        public License GetLocalLicenseData (string appName)
        {
            var query = ResourceStrings.ReadString(46482) + appName + ResourceStrings.ReadString(46597) +
                        Key2LicenseData + ResourceStrings.ReadString(9035);

            var licenseData = new SQLUtility(SmartApp).ExecuteCommandScalar(query);
            if (licenseData != null)
            {
                return JsonConvert.DeserializeObject<License>(Encoding.UTF8.GetString(Convert.FromBase64String(licenseData.ToString())), Converter.Settings);
            }

            return null;
        }

        public License GetLocalLicenseData()
        {
            return GetLocalLicenseData(SmartApp._appName);
        }

        /// <summary>
        /// Returns the stored license key as text, or null when the scalar query finds nothing for
        /// this app name.
        /// </summary>
        public string GetLocalLicenseKey(string appName)
        {
            var query = ResourceStrings.ReadString(46626) + appName + ResourceStrings.ReadString(46597) +
                        Key2LicenseKey + ResourceStrings.ReadString(9035);

            var licenseKeyResponse = new SQLUtility(SmartApp).ExecuteCommandScalar(query);

            if (licenseKeyResponse == null) return null;

            return licenseKeyResponse.ToString();
        }

        public void GetSage(string moduleName)
        {
        }

        /// <summary>
        /// Passes when any requested module appears in the company's licensed modules, compared
        /// case-insensitively under the current culture.
        /// </summary>
        public void GetSage(List<string> moduleNames)
        {
            var currentLicenseModules = new LicenseUtility(SmartApp).GetCompanyModulesList();

            var activeLicenseModule = moduleNames.Where(x => currentLicenseModules.Any(l => String.Equals(x, l, StringComparison.CurrentCultureIgnoreCase)))
                .ToList();

            // The first match in moduleNames order wins. Example: requested ["A","B"] and licensed
            // ["b","C"] give the match list ["B"], so the license key becomes "B" with the active
            // status text.
            if (activeLicenseModule.Any())
            {
                var moduleLicensed = activeLicenseModule.FirstOrDefault();
                SmartApp.License = new License
                {
                    Key = moduleLicensed,
                    Status = ResourceStrings.ReadString(46729)
                };
                return;
            }

            var errorMessage = Global.InfoTheModel + ResourceStrings.ReadString(7215) + string.Join(ResourceStrings.ReadString(14451), moduleNames) + ResourceStrings.ReadString(7215) +
                               Global.InfoNotExistOnLicense + ResourceStrings.ReadString(7215) + string.Join(ResourceStrings.ReadString(8817), currentLicenseModules);
            // Shown whatever CanShowMessages is. This branch changes neither IsValidLicense nor
            // SmartApp.License.
            var dialogResult = MessageBox.Show(errorMessage, SmartApp._appName, MessageBoxButtons.OK);
        }

        public void GetJaldaZo(bool countCheckAttemps = false, string appName = "")
        {
            // An empty or null appName means the running app's own name.
            var _appName = string.IsNullOrEmpty(appName) ? SmartApp._appName : appName;

            // The null-conditional ToString keeps the result null when no key row exists, and that
            // null decides the branches below.
            var licenseKeyResponse =
                new SQLUtility(SmartApp).ExecuteCommandScalar(ResourceStrings.ReadString(46626) + _appName +
                    ResourceStrings.ReadString(46597) + Key2LicenseKey + ResourceStrings.ReadString(9035))?.ToString();

            // With no stored key, either the license window opens (EXE mode with messages allowed)
            // or DefaultError marks the license invalid. Execution then continues to the
            // cached-data fallback.
            if (licenseKeyResponse == null)
            {
                if (SmartApp.LicenseSettings.EXE && CanShowMessages)
                {
                    var dialogResult = ShowLicenseWindow();
                }
                else
                {
                    DefaultError(string.Empty);
                }
            }

            if (licenseKeyResponse != null)
            {
                SmartApp.License = GetRemote(_appName, licenseKeyResponse, SmartApp._fiscalNumber);

                if (SmartApp.License != null)
                {
                    // An ErrorCode of -1 skips both the check and the caching, so the code at 188
                    // replaces the remote answer with the cached copy.
                    if (SmartApp.License.ErrorCode != -1)
                    {
                        // The remote license is rejected when its status differs from the active
                        // status text, ignoring case, or when VerifyProject refuses its product
                        // name and ID.
                        if (!SmartApp.License.Status.Equals(ResourceStrings.ReadString(46729), StringComparison.OrdinalIgnoreCase) ||
                            !VerifyProject(_appName, SmartApp.License.Productname, Convert.ToInt32(SmartApp.License.ProductID)))
                        {
                            SmartApp.Logger.Info(String.Format(ResourceStrings.ReadString(46742), SmartApp.LicenseSettings.EXE, CanShowMessages, GetType().Name, MethodBase.GetCurrentMethod().Name));

                            if (SmartApp.LicenseSettings.EXE && CanShowMessages)
                            {
                                var dialogResult = ShowLicenseWindow();
                            }
                            else
                            {
                                DefaultError(SmartApp.License != null ? JsonConvert.SerializeObject(SmartApp.License) : string.Empty);
                            }
                        }

                        // Runs even when the check above failed, so the cache holds the latest
                        // remote answer rather than the last valid one.
                        SetLocalLicenseData(_appName, SmartApp.License);
                    }
                }
            }

            if (SmartApp.License == null || SmartApp.License.ErrorCode == -1)
            {
                SmartApp.License = GetLocalLicenseData(_appName);
            }

            // This final check looks only at status; VerifyProject is not applied again, so a
            // cached license passes on status alone. A license already rejected at 179 reaches
            // DefaultError a second time here.
            if (SmartApp.License == null ||
                SmartApp.License != null && !SmartApp.License.Status.Equals(ResourceStrings.ReadString(46729), StringComparison.OrdinalIgnoreCase))
            {
                IsValidLicense = false;
                DefaultError(SmartApp.License != null ? JsonConvert.SerializeObject(SmartApp.License) : string.Empty);
            }
        }

        /// <summary>
        /// The result lists the current app's settings first, then each compatible app that has
        /// settings, in the listed order. Names without settings are skipped silently and
        /// duplicates are kept. First throws InvalidOperationException when the current app has no
        /// settings entry.
        /// </summary>
        public List<LicenseSettings> GetLicensesToSearch()
        {
            var licenseSettingsToSearch = new List<LicenseSettings>();
            var licenseSettingsCurrentApp = LicenseUtility.LicenseSettings.First(x => x.AppName.Equals(SmartApp._appName, StringComparison.OrdinalIgnoreCase));
            licenseSettingsToSearch.Add(licenseSettingsCurrentApp);

            licenseSettingsCurrentApp.CompatibleAppNames?.ForEach(x =>
            {
                var licenseSettings = LicenseUtility.LicenseSettings.FirstOrDefault(y => y.AppName.Equals(x, StringComparison.OrdinalIgnoreCase));

                if (licenseSettings != null)
                {
                    licenseSettingsToSearch.Add(licenseSettings);
                }
            });

            return licenseSettingsToSearch;
        }

        /// <summary>
        /// When validation is turned off or the config is invalid, no check runs, but
        /// SetLocalProject still runs and SmartApp still receives IsValidLicense, which is true
        /// unless an earlier failure set it false.
        /// </summary>
        public void Init(bool showJaldaZoLicenseDialog = true, bool countCheckAttemps = false)
        {
            var licenseSettings = LicenseUtility.LicenseSettings.First(x => x.AppName.Equals(SmartApp._appName, StringComparison.OrdinalIgnoreCase));

            if (licenseSettings.ValidateLicense)
            {
                if (SmartApp.IsValidConfig)
                {
                    if (licenseSettings.SageLicensing)
                    {
                        if (!string.IsNullOrEmpty(licenseSettings.ModuleName))
                        {
                            GetSage(licenseSettings.ModuleName);
                        }
                        else
                        {
                            GetSage(licenseSettings.ModuleNames);
                        }
                    }
                    else
                    {
                        // Passing false here skips the remote check entirely, leaving
                        // IsValidLicense unchanged.
                        if (showJaldaZoLicenseDialog)
                        {
                            GetJaldaZo(countCheckAttemps, SmartApp._appName);
                        }
                    }
                }
            }

            SetLocalProject(SmartApp._appName);

            SmartApp.IsValidLicense = IsValidLicense;
        }

        /// <summary>
        /// Checks a candidate key against the remote service without touching SmartApp.License or
        /// the database, and logs the reason for a rejection. ErrorCode is not consulted, so the
        /// license is judged on status and product only.
        /// </summary>
        public bool IsValidJaldaZoLicense(string key)
        {
            var isValidLicense = true;

            var license = GetRemote(SmartApp._appName, key, SmartApp._fiscalNumber);

            if (license != null)
            {
                if (!license.Status.Equals(ResourceStrings.ReadString(46729), StringComparison.OrdinalIgnoreCase) ||
                    !VerifyProject(SmartApp._appName, license.Productname, Convert.ToInt32(license.ProductID)))
                {
                    isValidLicense = false;
                    SmartApp.Logger.Error($"{Global.InfoLicenseNotValid}{ResourceStrings.ReadString(46874)}{SmartApp._appName}{ResourceStrings.ReadString(46897)}{key}{ResourceStrings.ReadString(46912)}{license.Status}");
                }
            }
            else
            {
                SmartApp.Logger.Error($"{Global.InfoEmptyLicense}");
                isValidLicense = false;
            }

            return isValidLicense;
        }

        /// <summary>
        /// Encodes in the reverse order of GetLocalLicenseData: JSON, then ASCII bytes, then
        /// base64. A null license serializes to "null", which reads back as a null License.
        /// </summary>
        public void SetLocalLicenseData(string appName, License license)
        {
            var json = JsonConvert.SerializeObject(license);
            var base64Data = Convert.ToBase64String(Encoding.ASCII.GetBytes(json));

            new SQLUtility(SmartApp).ExecuteCommand(ResourceStrings.ReadString(46933) + appName + ResourceStrings.ReadString(47137) + Key2LicenseData +
                                                    ResourceStrings.ReadString(47137) + base64Data + ResourceStrings.ReadString(47190), 15);
        }

        /// <summary>
        /// The resource fragments are joined into a single command in which appName and
        /// Key2LicenseKey each appear three times and licenseKey twice, all inserted into the text
        /// as given.
        /// </summary>
        public void SetLocalLicenseKey(string appName, string licenseKey)
        {
            new SQLUtility(SmartApp).ExecuteCommand(
                ResourceStrings.ReadString(50154) + appName + ResourceStrings.ReadString(50294) + Key2LicenseKey + ResourceStrings.ReadString(50323) + licenseKey +
                ResourceStrings.ReadString(50493) + appName + ResourceStrings.ReadString(50294) + Key2LicenseKey + ResourceStrings.ReadString(51249) + appName +
                ResourceStrings.ReadString(51851) + Key2LicenseKey + ResourceStrings.ReadString(51851) + licenseKey + ResourceStrings.ReadString(51860), 15);
        }

        public void SetLocalProject(string appName)
        {
            var appId = LicenseUtility.GetAppID(appName);

            // The template receives the app ID in two positions and the app name in a third.
            new SQLUtility(SmartApp).ExecuteCommand(string.Format(ResourceStrings.ReadString(51959), appId, appId, appName), 15);
        }

        /// <summary>
        /// Returns false with a message naming the status, key and fiscal number when the status is
        /// not active, and the VerifyProject result with an empty message when it is. A null
        /// license, or any exception (which is logged), gives false with an empty message.
        /// </summary>
        public Tuple<bool, string> Verify(string appName, string key)
        {
            try
            {
                var license = GetRemote(appName, key, SmartApp._fiscalNumber);
                if (license != null)
                {
                    if (!license.Status.Equals(ResourceStrings.ReadString(46729), StringComparison.OrdinalIgnoreCase))
                    {
                        return Tuple.Create(false, ResourceStrings.ReadString(20571) + license?.Status + ResourceStrings.ReadString(46897) + key + ResourceStrings.ReadString(52449) + SmartApp._fiscalNumber);
                    }

                    return Tuple.Create(VerifyProject(appName, license.Productname, Convert.ToInt32(license.ProductID)), string.Empty);
                }
            }
            catch (Exception e)
            {
                SmartApp.Logger.Error(e);
            }

            return Tuple.Create(false, string.Empty);
        }

        public bool VerifyLocalLicense(License license)
        {
            // Only the status is compared; product name and ID are not checked here.
            if (license == null) return false;
            if (license.Status.Equals(ResourceStrings.ReadString(46729), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        ///     when fails, the count of tries is executed and if it reaches the maximum, message is showed and the user can't start the
        ///     program
        /// </summary>
        private void DefaultError(string message, bool countTries = false)
        {
            // With countTries false, which every caller in this class uses, the counter is
            // untouched and the branch at 355 always runs, so the license is marked invalid at
            // once.
            if (countTries)
            {
                _countTries++;
            }

            // The extra part, which callers fill with the serialized license JSON, is appended
            // only when message is non-empty.
            var option = Global.InfoVerifyLicenseAddon + ResourceStrings.ReadString(7215) + SmartApp._appName + ResourceStrings.ReadString(7215) + Global.InfoLicense +
                         (string.IsNullOrEmpty(message) ? string.Empty : ResourceStrings.ReadString(37367) + Global.InfoLicense + ResourceStrings.ReadString(52482) + message);

            if (countTries)
            {
                SmartApp.Logger.Error(string.Format(ResourceStrings.ReadString(52487), _countTries, MAX_COUNT_TRIES, option));
            }

            // With countTries set, a count of 99 becoming 100 reaches the limit and invalidates
            // the license, while a count of 42 only logs a warning.
            if (_countTries >= MAX_COUNT_TRIES || !countTries)
            {
                IsValidLicense = false;

                if (countTries)
                {
                    SmartApp.Logger.Error($"{ResourceStrings.ReadString(52530)}");
                }

                if (SmartApp.LicenseSettings.EXE && CanShowMessages)
                {
                    var dialogResult = MessageBox.Show(option, SmartApp._appName, MessageBoxButtons.OK);
                }
            }
            else
            {
                SmartApp.Logger.Warn(string.Format(ResourceStrings.ReadString(52621), _countTries, MAX_COUNT_TRIES));
            }
        }

        /// <summary>
        /// Shows the license view modally and disposes it when it closes; the callers here discard
        /// the dialog result.
        /// </summary>
        private DialogResult ShowLicenseWindow()
        {
            var dialogResult = DialogResult.OK;

            using (var f = new LicenseView(true, SmartApp))
            {
                dialogResult = f.ShowDialog();
            }

            return dialogResult;
        }

        public bool IsModuleActive(int id)
        {
            return true;
        }

        #region Private methods

        /// <summary>
        /// When the first allowed ID is non-zero, a matching product name or a listed product ID is
        /// enough. Example: app "X" with IDs [5,7] accepts product "Y"/7 and rejects "Y"/9. A first
        /// ID of 0, or an empty list (FirstOrDefault yields 0), requires an exact, case-sensitive
        /// name match.
        /// </summary>
        private bool VerifyProject(string toVerifyAppName, string currentProductName, int currentProductId)
        {
            var allowedIds = LicenseUtility.GetLicenseIds(toVerifyAppName).ToList();

            if (allowedIds.FirstOrDefault() != 0)
            {
                if (currentProductName != toVerifyAppName && !allowedIds.Contains(currentProductId))
                {
                    return false;
                }
            }
            else
            {
                if (currentProductName != toVerifyAppName)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>Extracts the auth token from the auth response</summary>
        private string GetTokenFromAuthResponse(string authResponse)
        {
            // Returns null for empty or whitespace input instead of searching.
            if (string.IsNullOrWhiteSpace(authResponse))
                return null;

            try
            {
                // The search is plain text rather than JSON parsing: it finds the key text
                // ignoring case, then takes whatever lies between the next two double quotes.
                var tokenKeyIndex = authResponse.IndexOf(ResourceStrings.ReadString(52753), StringComparison.OrdinalIgnoreCase);
                if (tokenKeyIndex < 0)
                    return null;

                // Find the opening quote after the key
                var colonIndex = authResponse.IndexOf('"', tokenKeyIndex + ResourceStrings.ReadString(52753).Length);
                if (colonIndex < 0)
                    return null;

                // Find the closing quote
                var closingQuoteIndex = authResponse.IndexOf('"', colonIndex + 1);
                if (closingQuoteIndex < 0)
                    return null;

                // Example: with quotes at index 14 and 18, Substring(15, 3) returns the three
                // characters between them, trimmed.
                var token = authResponse.Substring(colonIndex + 1, closingQuoteIndex - colonIndex - 1).Trim();
                return token;
            }
            catch (Exception ex)
            {
                // Any unexpected failure is logged and reported as "no token".
                SmartApp.Logger.Error(ex, string.Format(ResourceStrings.ReadString(52770), ex));
                return null;
            }
        }

        /// <summary>Logs HTTP response details including URL and body (limited to 500 chars)</summary>
        private void LogHttpError(HttpResponseMessage response, string responseContent)
        {
            // The content type falls back to a resource text when missing. The body is flagged as
            // HTML by its leading text after trimming.
            var contentType = response.Content?.Headers?.ContentType?.ToString() ?? ResourceStrings.ReadString(52835);
            var isHtml = responseContent != null && responseContent.TrimStart().StartsWith(ResourceStrings.ReadString(52848));
            // A 1200-character body is cut to its first 500 characters plus a resource suffix; an
            // empty or null body is replaced by a resource text.
            var bodyPreview = string.IsNullOrEmpty(responseContent) ? ResourceStrings.ReadString(52851) : responseContent.Length > 500 ? responseContent.Substring(0, 500) + ResourceStrings.ReadString(37517) : responseContent;

            SmartApp.Logger.Error(
                string.Format(ResourceStrings.ReadString(52866), response.RequestMessage?.RequestUri) +
                string.Format(ResourceStrings.ReadString(52947), (int) response.StatusCode, response.StatusCode, contentType) +
                ResourceStrings.ReadString(53020) + (isHtml ? ResourceStrings.ReadString(53050) : ResourceStrings.ReadString(53033)) + ResourceStrings.ReadString(53059) + bodyPreview);
        }

        /// <summary>
        /// Step 1: Call authentication endpoint to get bearer token
        /// </summary>
        public async Task<string> RequestTokenAsync(string username, string password)
        {
            // Returns the raw response body, not the token, so callers must run
            // GetTokenFromAuthResponse on it; the result is an empty string after an exception.
            // The HTTP status is not checked, and only a missing token triggers LogHttpError.
            var responseContent = string.Empty;

            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Clear();
                    client.DefaultRequestHeaders.Accept.ParseAdd(ResourceStrings.ReadString(55080));
                    client.DefaultRequestHeaders.UserAgent.ParseAdd(ResourceStrings.ReadString(55087));

                    // Serialized as JSON with the property names user and password.
                    var authPayload = new
                    {
                        user = username,
                        password = password
                    };

                    var content = new StringContent(JsonConvert.SerializeObject(authPayload), Encoding.UTF8, ResourceStrings.ReadString(37659));

                    // The endpoint is Url joined directly to a resource path, with no separator
                    // added.
                    var response = await client.PostAsync($"{Url}{ResourceStrings.ReadString(55134)}", content);

                    responseContent = await response.Content.ReadAsStringAsync();

                    var parsedToken = GetTokenFromAuthResponse(responseContent);
                    if (parsedToken == null)
                    {
                        LogHttpError(response, responseContent);
                    }
                }
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex, string.Format(ResourceStrings.ReadString(55153), ex));
            }

            return responseContent;
        }

        /// <summary>
        /// Step 2: Send license data to remote API using bearer token
        /// </summary>
        public async Task<string> SendLicenseAsync(string bearerToken, string jsonPayload)
        {
            // Sends the token under a resource-defined authorization scheme and returns the body
            // whatever the status code, or an empty string after an exception, which is logged.
            var responseContent = string.Empty;

            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Clear();
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(ResourceStrings.ReadString(17141), bearerToken);
                    client.DefaultRequestHeaders.Accept.ParseAdd(ResourceStrings.ReadString(55080));
                    client.DefaultRequestHeaders.UserAgent.ParseAdd(ResourceStrings.ReadString(55087));

                    var content = new StringContent(jsonPayload, Encoding.UTF8, ResourceStrings.ReadString(37659));

                    var response = await client.PostAsync($"{Url}{ResourceStrings.ReadString(55212)}", content);

                    responseContent = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex, string.Format(ResourceStrings.ReadString(55231), ex));
            }

            return responseContent;
        }

        /// <summary>
        /// Complete flow: Auth + Send License
        /// </summary>
        public async Task<string> CallAuthAndSendLicense(string authUser, string authPassword, string jsonPayload)
        {
            // Parses the token out of the raw auth body. When none is found, returns a fixed
            // resource text instead of a service response, so callers must compare the result to
            // tell the cases apart. Exceptions are logged and rethrown.
            var response = string.Empty;
            try
            {
                var token = await RequestTokenAsync(authUser, authPassword);
                var realToken = GetTokenFromAuthResponse(token);

                if (string.IsNullOrEmpty(realToken))
                {
                    SmartApp.Logger.Error($"{ResourceStrings.ReadString(55288)}");
                    return ResourceStrings.ReadString(55371);
                }

                response = await SendLicenseAsync(realToken, jsonPayload);
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex, string.Format(ResourceStrings.ReadString(55501), ex));
                throw;
            }

            return response;
        }

        #endregion
    }
}
