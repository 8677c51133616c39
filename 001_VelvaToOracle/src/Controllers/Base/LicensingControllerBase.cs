/*
 * Checks, stores and reports the license of an Oracle-backed app. The stored data is two registry
 * rows per app name: the raw license key and a Base64-encoded JSON license record. Init is the
 * entry point; it reads the app's LicenseSettings entry and runs either GetSage, which matches
 * module names against the company's modules, or GetSmartDigit, which checks the stored key
 * remotely and falls back to the stored record. Init then records the project and copies
 * IsValidLicense onto SmartApp. A separate HTTP path gets a token and posts license JSON to
 * endpoints under Url.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using VelvaTo.Core.Localization;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.Oracle.Interfaces;
using VelvaTo.Oracle.Utilities;
using VelvaTo.Oracle.Views;
using License = VelvaTo.Core.Models.License;
using LicenseUtility = VelvaTo.SQLServer.Utilities.LicenseUtility;
using LicenseView = VelvaTo.SQLServer.Views.LicenseView;

namespace VelvaTo.Oracle.Controllers.Base
{
    /// <summary>
    /// Subclasses supply GetRemote and SetRemoteNotes, and everything else here goes through
    /// SmartApp, so SmartApp must be set before any other member is used.
    /// </summary>
    public abstract class LicensingControllerBase : Interfaces.ILicensing<License>
    {
        /// <summary>
        /// Goes up only when ShowMessageErrorCount is called with countAttemps true; blocking
        /// starts once it reaches _maxCountAttemps.
        /// </summary>
        private int _countAttemps;
        private const int _maxCountAttemps = 100;
        private ISmartApp _smartApp;
        /// <summary>
        /// Both endpoint names are appended straight to Url with no separator, so Url must already
        /// end with the path separator.
        /// </summary>
        private const string _urlAuth = "auth.php";
        private const string _urlLicenses = "lics.php";
        private string _url;

        protected LicensingControllerBase(ISmartApp smartApp, string url, bool canShowMessages = true)
        {
            SmartApp = smartApp;
            CanShowMessages = canShowMessages;
            Url = url;
        }

        public ISmartApp SmartApp
        {
            get { return _smartApp; }
            set { _smartApp = value; }
        }

        /// <summary>
        /// Registry names for the two stored rows; each row is keyed by app name plus one of these.
        /// </summary>
        public string Key2LicenseKey { get; } = Global.Key2LicenseKey;

        public string Key2LicenseData { get; } = Global.Key2LicenseData;

        /// <summary>
        /// Starts true and this class only ever sets it to false; Init copies the final value to
        /// SmartApp.IsValidLicense.
        /// </summary>
        public bool IsValidLicense { get; set; } = true;
        public bool CanShowMessages { get; set; } = true;

        protected string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// GetSmartDigit treats a null result, or a license with ErrorCode -1, as a failed lookup
        /// and then falls back to the stored record.
        /// </summary>
        public abstract License GetRemote(string appName, string key, string fiscalNumber);

        public abstract License SetRemoteNotes(string appName, string key, string fiscalNumber, string notes);


        /// <summary>
        ///     Busca a licença dentro do banco
        /// </summary>
        /// <returns></returns>
        public License GetLocalLicenseData(string appName)
        {
            // The stored value is Base64 of UTF-8 JSON, the reverse of
            // SetLocalLicenseData(appName, License); no row gives null.
            var license = GetLocalLicenseData(appName, Key2LicenseData);
            if (license != null)
            {
                return JsonConvert.DeserializeObject<License>(Encoding.UTF8.GetString(Convert.FromBase64String(license.ToString())), VelvaTo.Core.Converters.Converter.Settings);
            }

            return null;
        }

        public License GetLocalLicenseData()
        {
            // Same as the overload above, for the current SmartApp._appName.
            return GetLocalLicenseData(SmartApp._appName);
        }

        public string GetLocalLicenseKey(string appName)
        {
            // Returns the key exactly as stored, or null when no row exists.
            var license = GetLocalLicenseData(appName, Key2LicenseKey);
            if (license == null)
            {
                return null;
            }
            return license.ToString();
        }

        /// <summary>
        /// This overload does nothing, so when Init takes the ModuleName path, SmartApp.License and
        /// IsValidLicense stay unchanged.
        /// </summary>
        public void GetSage(string moduleName)
        {
        }

        public void GetSage(List<string> moduleNames)
        {
            var sageModuleNames = new LicenseUtility(SmartApp).GetCompanyModulesList();

            // The match ignores case under the current culture and keeps the order of moduleNames.
            // Example: requested ["Stock","Sales"] with company modules ["sales"] gives ["Sales"],
            // so the license becomes Key "Sales", Status "active".
            var sageLicense = moduleNames.Where(moduleName => sageModuleNames.Any(sageModuleName => String.Equals(moduleName, sageModuleName, StringComparison.CurrentCultureIgnoreCase))).ToList();
            if (sageLicense.Any())
            {
                var license = sageLicense.FirstOrDefault();
                SmartApp.License = new License { Key = license, Status = "active" };
            }
            else
            {
                // When nothing matches, the message lists every requested name and every company
                // module, but IsValidLicense is left as it was.
                var notExistModules = String.Join(", ", moduleNames);

                var result = MessageBox.Show(Global.InfoTheModel + " " + notExistModules + " " + Global.InfoNotExistOnLicense + " " + string.Join(", ", sageModuleNames), SmartApp._appName, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        ///     Authenticate usa as informações do SmartApp para verificar a validade do Produto do cliente
        /// </summary>
        /// <param name="countCheckAttemps"></param>
        public void GetSmartDigit(bool countCheckAttemps = false, string appName = "")
        {
            // A null or empty appName falls back to SmartApp._appName.
            var lanName = string.IsNullOrEmpty(appName) ? SmartApp._appName : appName;
            var key = GetLocalLicenseData(lanName, Key2LicenseKey)?.ToString();

            // With no stored key, the dialog is shown only in EXE mode with messages allowed;
            // otherwise ShowMessageErrorCount clears IsValidLicense. The key is not read again
            // after the dialog closes.
            if (key == null)
            {
                if (SmartApp.LicenseSettings.EXE && CanShowMessages)
                {
                    ShowSmartDigitLicenseDialog();
                }
                else
                {
                    ShowMessageErrorCount(string.Empty);
                }
            }

            if (key != null)
            {
                SmartApp.License = GetRemote(lanName, key, SmartApp._fiscalNumber);

                if (SmartApp.License != null)
                {
                    // An ErrorCode of -1 skips both validation and the local save, so a failed
                    // lookup never overwrites the stored record.
                    if (SmartApp.License.ErrorCode != -1)
                    {
                        // A non-active status or a product mismatch shows the dialog or the error
                        // message. The remote license is still saved at the next step, so later
                        // local reads see the same status.
                        if (!SmartApp.License.Status.Equals("active", StringComparison.OrdinalIgnoreCase) || !ValidateProduct(lanName, SmartApp.License.Productname, Convert.ToInt32(SmartApp.License.ProductID)))
                        {
                            SmartApp.Logger.Info($"ShowSmartDigitLicenseDialog?: {SmartApp.LicenseSettings.EXE} | {CanShowMessages} | {GetType().Name} | {MethodBase.GetCurrentMethod().Name}");
                            if (SmartApp.LicenseSettings.EXE && CanShowMessages)
                            {
                                ShowSmartDigitLicenseDialog();
                            }
                            else
                            {
                                ShowMessageErrorCount(SmartApp.License != null ? JsonConvert.SerializeObject(SmartApp.License) : string.Empty);
                            }
                        }

                        // atualiza a licença local
                        SetLocalLicenseData(lanName, SmartApp.License);
                    }
                }
            }

            // Caso servidor online retorne inválido não faz nada. Caso contrário pega a licença Offline
            var license = SmartApp.License;
            // If the remote lookup gave nothing usable, the stored record is used instead, decoded
            // by GetLocalLicenseData.
            if (license == null || license.ErrorCode == -1)
            {
                SmartApp.License = GetLocalLicenseData(lanName);
            }

            // The final check looks only at Status; a product mismatch is dealt with only in the
            // branch above.
            if (SmartApp.License == null || (SmartApp.License != null && !SmartApp.License.Status.Equals("active", StringComparison.OrdinalIgnoreCase)))
            {
                IsValidLicense = false;

                ShowMessageErrorCount(SmartApp.License != null ? JsonConvert.SerializeObject(SmartApp.License) : string.Empty);
            }
        }

        public List<LicenseSettings> GetLicensesToSearch()
        {
            var licensesToSearch = new List<LicenseSettings>();

            //Adiciona o próprio projeto
            var currentApp = LicenseUtility.LicenseSettings.First(settings => settings.AppName.Equals(SmartApp._appName, StringComparison.OrdinalIgnoreCase));            

            licensesToSearch.Add(currentApp);

            // Adiciona o projeto que possuem acesso ao projeto atual
            var currentAppCompatibility = currentApp.CompatibleAppNames;            
            // Compatible names with no settings entry are skipped; a name listed twice is added
            // twice.
            currentAppCompatibility?.ForEach(compatibleAppName =>
            {
                var licenseApp = LicenseUtility.LicenseSettings.FirstOrDefault(settings => settings.AppName.Equals(compatibleAppName, StringComparison.OrdinalIgnoreCase));
                
                if (licenseApp != null)
                {
                    licensesToSearch.Add(licenseApp);
                }
            });

            return licensesToSearch;
        }

        public void Init(bool showSmartDigitLicenseDialog = true, bool countCheckAttemps = false)
        {
            // Throws the same way as GetLicensesToSearch when the app has no settings entry.
            var appConfig = LicenseUtility.LicenseSettings.First(settings => settings.AppName.Equals(SmartApp._appName, StringComparison.OrdinalIgnoreCase));

            // When ValidateLicense or IsValidConfig is false, no check runs and IsValidLicense
            // keeps its current value, true unless an earlier call set it false.
            if (appConfig.ValidateLicense)
            {
                if (SmartApp.IsValidConfig)
                {
                    if (appConfig.SageLicensing)
                    {
                        if (!string.IsNullOrEmpty(appConfig.ModuleName))
                        {                            
                            GetSage(appConfig.ModuleName);
                        }
                        else
                        {                            
                            GetSage(appConfig.ModuleNames);
                        }
                    }
                    else if (showSmartDigitLicenseDialog)
                    {
                        GetSmartDigit(countCheckAttemps, SmartApp._appName);                        
                    }
                }
            }

            // Runs on every path, whether or not a license check took place.
            SetLocalProject(SmartApp._appName);

            SmartApp.IsValidLicense = IsValidLicense;
        }

        /// <summary>
        ///     Verificações válidas online
        ///     - Licença Válida no servidor
        ///     - Licença corrente possue o ProductId selecionado
        /// </summary>
        public bool IsValidSmartDigitLicense(string key)
        {
            // Only logs and returns a result; it never changes SmartApp.License, the stored rows
            // or IsValidLicense.
            var isValidLicense = true;

            var licenseRemote = GetRemote(SmartApp._appName, key, SmartApp._fiscalNumber);

            if (licenseRemote != null)
            {
                if (!licenseRemote.Status.Equals("active", StringComparison.OrdinalIgnoreCase) || !ValidateProduct(SmartApp._appName, licenseRemote.Productname, Convert.ToInt32(licenseRemote.ProductID)))
                {
                    isValidLicense = false;
                    SmartApp.Logger.Error($"{Global.InfoLicenseNotValid} " + $"Pesquisa: {SmartApp._appName}, chave: {key}, Status: {licenseRemote.Status}");
                }
            }
            else
            {
                SmartApp.Logger.Error(Global.InfoEmptyLicense ?? "");
                isValidLicense = false;
            }

            return isValidLicense;
        }

        /// <summary>
        ///     Retorna a licença armazenada no banco
        /// </summary>
        /// <returns></returns>
        private object GetLocalLicenseData(string appName, string type)
        {
            var db = new OracleUtility(SmartApp);

            // Returns the scalar result of the query, bound to the app name and the registry name
            // (the key or the data row).
            return db.ExecuteCommandScalar(Global.SELECT_REG,
                                           db.CreateParameter(":p_app_name", appName, DbType.String),
                                           db.CreateParameter(":p_reg_name", type, DbType.String));
        }

        private void SetLocalLicenseData(string appName, string key, string value)
        {
            var db = new OracleUtility(SmartApp);
            db.ExecuteCommandCommandWithAffectedRows(Global.UPDATE_REG, 15,
                                                     OracleUtility.CreateParameter(":p_app_name", appName),
                                                     OracleUtility.CreateParameter(":p_reg_name", key),
                                                     OracleUtility.CreateParameter(":p_reg_value", value));
        }

        /// <summary>
        ///     Grava a licença no banco
        /// </summary>
        /// <param name="license"></param>
        public void SetLocalLicenseData(string appName, License license)
        {
            // JSON, then UTF-8 bytes, then Base64, which is the order GetLocalLicenseData undoes.
            // Serializing uses the default settings, while reading uses Converter.Settings.
            var licJSON = JsonConvert.SerializeObject(license);
            var licBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(licJSON));
            SetLocalLicenseData(appName, Key2LicenseData, licBase64);
        }

        public void SetLocalLicenseKey(string appName, string licenseKey)
        {
            SetLocalLicenseData(appName, Key2LicenseKey, licenseKey);
        }

        public void SetLocalProject(string appName)
        {
            // The project id comes from LicenseUtility.GetAppID and is written together with the
            // app name.
            var id = LicenseUtility.GetAppID(appName);
            var db = new OracleUtility(SmartApp);

            db.ExecuteCommandCommandWithAffectedRows(Global.UPDATE_PROJECT, 15,
                                                     OracleUtility.CreateParameter(":p_app_id", id),
                                                     OracleUtility.CreateParameter(":p_app_name", appName));
        }

        /// <summary>
        /// Returns (false, reason) for a non-active status and (ValidateProduct result, "") for an
        /// active one. A null license or any exception gives (false, ""); exceptions are logged,
        /// not rethrown.
        /// </summary>
        public Tuple<bool, string> Verify(string appName, string key)
        {
            try
            {
                var license = GetRemote(appName, key, SmartApp._fiscalNumber);

                if (license != null)
                {
                    if (!license.Status.Equals("active", StringComparison.OrdinalIgnoreCase))
                    {
                        return Tuple.Create(false, "Invalid status " + license?.Status + " for licence " + key + " and fiscal number " + SmartApp._fiscalNumber);
                    }

                    // Compara o nome do produto e o ID
                    return Tuple.Create(ValidateProduct(appName, license.Productname, Convert.ToInt32(license.ProductID)), string.Empty);
                }
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex);
            }

            return Tuple.Create(false, string.Empty);
        }

        /// <summary>
        /// Checks status only, never the product; a null license returns false.
        /// </summary>
        public bool VerifyLocalLicense(License license)
        {
            if (license == null)
            {
                return false;
            }

            if (license.Status.Equals("active", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every call in this class passes countAttemps false, so each call blocks at once:
        /// IsValidLicense becomes false and, in EXE mode with messages allowed, a message box
        /// appears. With true, the counter rises: calls 1 to 99 only log a warning, and call 100
        /// (99 -&gt; 100 &gt;= 100) and later ones block.
        /// </summary>
        private void ShowMessageErrorCount(string licenseInfo, bool countAttemps = false)
        {
            if (countAttemps)
            {
                _countAttemps++;
            }

            // Any license info is appended only when it is non-empty, so a missing key gives the
            // shorter message.
            var message = $"{Global.InfoVerifyLicenseAddon} {SmartApp._appName} {Global.InfoLicense}" + (string.IsNullOrEmpty(licenseInfo) ? string.Empty : $": {Global.InfoLicense} information: {licenseInfo}");

            if (countAttemps)
                SmartApp.Logger.Error($"Invalid license {_countAttemps}/{_maxCountAttemps}: {message}");

            if (_countAttemps >= _maxCountAttemps || !countAttemps)
            {
                IsValidLicense = false;
                if (countAttemps)
                    SmartApp.Logger.Error("Software Blocked! Check License.");

                if (SmartApp.LicenseSettings.EXE)
                {
                    if (CanShowMessages)
                    {
                        var result = MessageBox.Show(message, SmartApp._appName, MessageBoxButtons.OK);
                    }
                }
            }
            else
            {
                SmartApp.Logger.Warn($"Invalid license {_countAttemps}/{_maxCountAttemps}");
            }
        }


        /// <summary>
        /// Shown modally with the view disposed afterwards; callers in this class ignore the
        /// returned result.
        /// </summary>
        private DialogResult ShowSmartDigitLicenseDialog()
        {
            var result = DialogResult.OK;
            using (var view = new LicenseView(true, SmartApp)) result = view.ShowDialog();
            return result;
        }

        public bool IsModuleActive(int id)
        {
            // Returns true for every id.
            return true;
        }

        /// <summary>
        /// If the first id from GetLicenseIds is non-zero, a license passes when its product name
        /// equals the project name or its ProductID is in the list. Example: ids [12,15] with a
        /// different name passes for 15 and fails for 7. If the first id is 0 or the list is empty
        /// (FirstOrDefault gives 0), only the name match counts. Names are compared ordinally and
        /// are case-sensitive.
        /// </summary>
        private bool ValidateProduct(string currentProjectName, string productName, int productId)
        {
            // caso seja multimodul (sem modulo específico)
            var idList = LicenseUtility.GetLicenseIds(currentProjectName).ToList();
            if (idList.FirstOrDefault() != 0)
            {
                if (currentProjectName != productName && !idList.Contains(productId))
                {
                    return false;
                }
            }
            else
            {
                if (currentProjectName != productName)
                {
                    return false;
                }
            }
            return true;
        }

        #region http

        /// <summary>
        /// Scans the text instead of parsing JSON: it finds the first "token" property ignoring
        /// case, then the next colon, then the next quoted string. Example: {"token":"abc"} gives
        /// "abc". An escaped quote inside the value cuts the value short. A non-string value makes
        /// it return the next quoted text after the colon.
        /// </summary>
        private string ExtractRefreshToken(string source)
        {
            if (string.IsNullOrWhiteSpace(source))
                return null;

            try
            {
                // busca primeira ocorrência de "token":"...."
                var tokenProperty = "\"token\"";
                var idx = source.IndexOf(tokenProperty, StringComparison.OrdinalIgnoreCase);
                if (idx < 0) return null;

                // encontra o próximo caractere ':' após o nome da propriedade
                var colonIdx = source.IndexOf(':', idx + tokenProperty.Length);
                if (colonIdx < 0) return null;

                // procura a primeira aspa que inicia o valor
                var firstQuote = source.IndexOf('"', colonIdx);
                if (firstQuote < 0) return null;

                // procura a aspa que fecha o valor
                var secondQuote = source.IndexOf('"', firstQuote + 1);
                if (secondQuote < 0) return null;

                // retorna o valor entre as aspas
                return source.Substring(firstQuote + 1, secondQuote - firstQuote - 1).Trim();
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex, $"Erro extraindo token na requisição: {ex}");
                return null;
            }
        }

        private void LogHttpError(HttpResponseMessage resp, string requestBody)
        {
            // Falls back to a fixed placeholder when the response has no content type.
            var content = resp.Content?.Headers?.ContentType?.ToString() ?? "desconhecido";
            var isJson = requestBody != null && requestBody.TrimStart().StartsWith("{");
            // The body is logged up to 500 characters, with "..." added when cut;
            // RequestTokenAsync passes the response text here.
            var body = string.IsNullOrEmpty(requestBody) ? "(vazio)" :
                       requestBody.Length > 500 ? requestBody.Substring(0, 500) + "..." : requestBody;

            SmartApp.Logger.Error(
                $"Request {resp.RequestMessage?.RequestUri} blocked or errored. response {(int)resp.StatusCode} ({resp.StatusCode}), Content-Type: {content}\n" +
                $"StartWith: {(isJson ? "{" : "OutJson")}\n" +
                $"RequestBody: [{body}]"
            );
        }

        /// <summary>
        /// Returns the raw response text rather than the token; CallAuthAndSendLicense extracts the
        /// token. Returns an empty string on any exception. Each call creates and disposes its own
        /// HttpClient.
        /// </summary>
        public async Task<string> RequestTokenAsync(string username, string password)
        {
            var result = string.Empty;

            try
            {
                using var http = new HttpClient();
                http.DefaultRequestHeaders.Clear();
                http.DefaultRequestHeaders.Accept.ParseAdd("application/json"); // Garante que segue outro nível esperado pelo servidor
                http.DefaultRequestHeaders.UserAgent.ParseAdd("C#-HttpClient/1.0");

                // Credentials go as a JSON body, not as an Authorization header.
                var payload = new
                {
                    username = username,
                    password = password
                };

                var content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
                var resp = await http.PostAsync($"{Url}{_urlAuth}", content);
                result = await resp.Content.ReadAsStringAsync();

                // Only a response with no extractable token is logged; the text is returned either
                // way.
                if (ExtractRefreshToken(result) == null)
                {
                    LogHttpError(resp, result);
                }
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex, $"Exception at RequestTokenAsync {ex}");
            }
            return result;
        }

        /// <summary>
        /// Returns the response body whatever the status code, or an empty string if an exception
        /// is caught and logged.
        /// </summary>
        public async Task<string> SendLicenseAsync(string bearerToken, string jsonPayload)
        {
            var result = string.Empty;
            try
            {
                using var http = new HttpClient();
                http.DefaultRequestHeaders.Clear();
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
                http.DefaultRequestHeaders.Accept.ParseAdd("application/json"); // Garante que segue outro nível esperado pelo servidor
                http.DefaultRequestHeaders.UserAgent.ParseAdd("C#-HttpClient/1.0");

                var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                var resp = await http.PostAsync($"{Url}{_urlLicenses}", content);
                 result = await resp.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                SmartApp.Logger.Error(ex, $"Exception on SendLicenseAsync {ex}");
            }

            return result;
        }

        /// <summary>
        /// Runs authentication first, then the license post, using the token taken from the auth
        /// response.
        /// </summary>
        public async Task<string> CallAuthAndSendLicense(string authUser, string authPassword, string jsonPayload)
        {
            string result;            
            try
            {
                var authResponse = await RequestTokenAsync(authUser, authPassword);
                var accessToken = ExtractRefreshToken(authResponse);
                
                // A missing token gives a fixed error string rather than an exception, so callers
                // must check the returned text.
                if (string.IsNullOrEmpty(accessToken))
                {
                    SmartApp.Logger.Error("Token não localizado na resposta");                                       
                    return "Token not found, authentication error";
                }
                result = await SendLicenseAsync(accessToken, jsonPayload);                
            }
            catch (Exception ex)
            {
                // Unlike the two methods it calls, this one rethrows after logging.
                SmartApp.Logger.Error(ex, $"Exception occurred on CallAuthAndSendLicense: {ex}");
                throw;
            }
            return result;
        }
        #endregion http
    }
}
