/*
 * Fetches and updates license records from a remote service over HTTP. Each public call first gets
 * a bearer token through GetLicToken. It then sends a GET to the base Url plus an action path,
 * with the key, the value LicenseUtility.GetSecretKey returns for appName, and the fiscal number
 * as query parameters. The reply is decrypted with that same value and deserialized into a
 * License. A missing token or any non-blank error output yields null instead.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.Oracle.Controllers.Base;
using VelvaTo.Oracle.Interfaces;
using VelvaTo.Oracle.Utilities;
using HTTPUtility = VelvaTo.SQLServer.Utilities.HTTPUtility;
using LicenseUtility = VelvaTo.SQLServer.Utilities.LicenseUtility;
using System.Collections.Generic;
using System.Management;
using System.Net;

namespace VelvaTo.Oracle.Controllers
{
    public class LicensingController : LicensingControllerBase
    {
        /// <summary>
        /// The base receives the app, the token endpoint address and whether messages may be shown.
        /// </summary>
        public LicensingController(ISmartApp smartApp, bool canShowMessages = true) : base(smartApp, "https://auth.vendor.example/api/sso/token", canShowMessages)
        {
        }

        public override License GetRemote(string appName, string key, string fiscalNumber)
        {
            LicenseToken lToken = GetLicToken();

            if (lToken == null)
            {
                return null;
            }

            Dictionary<string, string> params1 = new Dictionary<string, string>() {
                { "Authorization", "Bearer " + lToken.Token }
            };

            string result = HTTPUtility.EXECUTE(Url + "/Get", $"key={key}&appname={LicenseUtility.GetSecretKey(appName)}&ft={fiscalNumber}", "GET", "", params1, out string responseError, out string err, "application/json", 20000, SecurityProtocolType.SystemDefault);

            if (!string.IsNullOrWhiteSpace(responseError) || !string.IsNullOrWhiteSpace(err))
            {
                return null;
            }

            // The decrypted text is parsed by JToken and turned back into a string before
            // JsonConvert maps it onto License.
            return JsonConvert.DeserializeObject<License>(JToken.Parse(CryptoUtility.Decrypt(result, LicenseUtility.GetSecretKey(appName))).ToString());
        }

        public override License SetRemoteNotes(string appName, string key, string fiscalNumber, string notes)
        {
            LicenseToken lToken = GetLicToken();

            if (lToken == null)
            {
                return null;
            }

            Dictionary<string, string> params1 = new Dictionary<string, string>() {
                { "Authorization", "Bearer " + lToken.Token }
            };

            string result = HTTPUtility.EXECUTE(Url + "/SetNotes", $"key={key}&appname={LicenseUtility.GetSecretKey(appName)}&ft={fiscalNumber}&notes={notes}", "GET", "", params1, out string responseError, out string err, "application/json", 20000, SecurityProtocolType.SystemDefault);

            if (!string.IsNullOrWhiteSpace(responseError) || !string.IsNullOrWhiteSpace(err))
            {
                // Both error outputs are logged at Info level before returning null; when SmartApp
                // is null, nothing is logged.
                SmartApp?.Logger.Info($"\n\n*********\n{responseError}\n***********\n{err}");
                return null;
            }

            return JsonConvert.DeserializeObject<License>(JToken.Parse(CryptoUtility.Decrypt(result, LicenseUtility.GetSecretKey(appName))).ToString());
        }

        private LicenseToken GetLicToken()
        {
            // Sends an empty GET to Url with no headers and discards the error outputs, so the
            // caller only sees whether result is null.
            HTTPUtility.EXECUTE(Url + "", "", "GET", "application/json", new Dictionary<string, string>(), out LicenseToken result, out string _, out string _, string.Empty, "application/json", 1200, SecurityProtocolType.SystemDefault);

            return result;
        }
    }
}
