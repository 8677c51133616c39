/*
 * Talks to the XD licence server at the base class's Url. Each request first posts to
 * "authenticate" for a bearer token, then posts a form body to the named method and decrypts the
 * reply with the app's secret key. GetRemote asks for the licence of a key and fiscal number;
 * SetRemoteNotes sends notes along with them. Both give null when authentication or the call
 * fails.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Controllers.Base;
using VelvaTo.XD.Interfaces;
using VelvaTo.XD.Utilities;

namespace VelvaTo.XD.Controllers
{
    public class LicensingController : LicensingControllerBase
    {
        /// <summary>
        /// "[SERVER]" is the licence server's address placeholder; until it is set, every remote
        /// check fails and the stored licence decides.
        /// </summary>
        public LicensingController(ISmartApp smartApp, bool canShowMessages = true) : base(smartApp, "[SERVER]", canShowMessages) { }

        public override License GetRemote(string appName, string key, string fiscalNumber)
        {
            // The app's secret key goes as AppHash, and the same key later decrypts the answer.
            return Request(appName, "GetLicense", "Key=" + key + "&AppHash=" + LicenseUtility.GetSecretKey(appName) + "&FiscalCode=" + fiscalNumber);
        }

        public override License SetRemoteNotes(string appName, string key, string fiscalNumber, string notes)
        {
            return Request(appName, "SetNotes", "Key=" + key + "&AppHash=" + LicenseUtility.GetSecretKey(appName) + "&FiscalCode=" + fiscalNumber + "&Notes=" + notes);
        }

        /// <summary>
        /// Authenticates, posts the form to the licence server and decrypts its answer; any failure
        /// gives null.
        /// </summary>
        private License Request(string appName, string method, string body)
        {
            HTTPUtility.EXECUTE<LicenseToken>(Url + "authenticate", string.Empty, "POST", string.Empty, new Dictionary<string, string>(), out LicenseToken licenseToken, out string code1, out string code2, userAgent: string.Empty);
            // No token means authentication failed, so the method itself is not called.
            if (licenseToken == null) return null;

            var addHeaders = new Dictionary<string, string> { { "X-Authorization", "Bearer " + licenseToken.Token } };
            string response = HTTPUtility.EXECUTE(Url + method, body, "POST", string.Empty, addHeaders, out code1, out code2, userAgent: string.Empty);
            // Either error code being non-empty counts as failure; it is logged at Info level and
            // the response body is left unread.
            if (!string.IsNullOrWhiteSpace(code1) || !string.IsNullOrWhiteSpace(code2))
            {
                SmartApp?.Logger.Info(method + " request failed: " + code1 + " - " + code2);
                return null;
            }

            // Nothing here catches errors from decrypting or parsing the answer, so those reach
            // the caller instead of giving null.
            return JsonConvert.DeserializeObject<License>(JToken.Parse(CryptoUtility.Decrypt(response, LicenseUtility.GetSecretKey(appName))).ToString());
        }
    }
}
