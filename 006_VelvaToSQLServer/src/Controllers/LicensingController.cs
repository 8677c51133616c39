/*
 * Client for a remote licensing service at the base class's Url. Each public call first gets a
 * bearer token from the authenticate endpoint. It then posts key/value fields with that token in
 * an X-Authorization header, decrypts the reply with the app's secret key and deserialises it into
 * a License. A missing token or a non-blank error code from the HTTP helper yields null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLServer.Controllers.Base;
using VelvaTo.SQLServer.Interfaces;
using VelvaTo.SQLServer.Utilities;
using System.Collections.Generic;
using System.Net;

namespace VelvaTo.SQLServer.Controllers
{
    public class LicensingController : LicensingControllerBase
    {

        public LicensingController(ISmartApp smartApp, bool canShowMessages = true) : base(smartApp, "[SERVER]", canShowMessages) { }

        public override License GetRemote(string appName, string key, string fiscalNumber)
        {
            LicenseToken licenseToken = GetLicenseToken();
            if (licenseToken == null) return null;
            Dictionary<string, string> addHeaders = new Dictionary<string, string>();
            addHeaders.Add("X-Authorization", "Bearer " + licenseToken.Token);
            string code1, code2;
            // The app's secret key is sent as AppHash and is also the key that decrypts the
            // response. The decrypted text is parsed by JToken first, so text that is not JSON
            // throws before deserialisation.
            var response = HTTPUtility.EXECUTE(Url + "GetLicense", "Key=" + key + "&AppHash=" + LicenseUtility.GetSecretKey(appName) + "&FiscalCode=" + fiscalNumber, "POST", string.Empty, addHeaders, out code1, out code2);
            // A non-blank value in either out code counts as failure; unlike SetRemoteNotes, this
            // path returns null without logging.
            if (!string.IsNullOrWhiteSpace(code1) || !string.IsNullOrWhiteSpace(code2)) return null;
            return JsonConvert.DeserializeObject<License>(JToken.Parse(CryptoUtility.Decrypt(response, LicenseUtility.GetSecretKey(appName))).ToString());

        }

        public override License SetRemoteNotes(string appName, string key, string fiscalNumber, string notes)
        {
            LicenseToken licenseToken = GetLicenseToken();
            if (licenseToken == null) return null;
            Dictionary<string, string> addHeaders = new Dictionary<string, string>();
            addHeaders.Add("X-Authorization", "Bearer " + licenseToken.Token);
            string code1, code2;
            string response = HTTPUtility.EXECUTE(Url + "SetNotes", "Key=" + key + "&AppHash=" + LicenseUtility.GetSecretKey(appName) + "&FiscalCode=" + fiscalNumber + "&Notes=" + notes, "POST", string.Empty, addHeaders, out code1, out code2);
            if (!string.IsNullOrWhiteSpace(code1) || !string.IsNullOrWhiteSpace(code2))
            {
                // The null-conditional on SmartApp means that with no app the log line is skipped
                // and null is still returned.
                SmartApp?.Logger.Info("SetNotes request failed: " + code1 + " - " + code2);
                return null;
            }
            return JsonConvert.DeserializeObject<License>(JToken.Parse(CryptoUtility.Decrypt(response, LicenseUtility.GetSecretKey(appName))).ToString());

        }

        private LicenseToken GetLicenseToken()
        {
            LicenseToken licenseToken;
            string code1, code2;
            // The body is empty with a JSON content type and no extra headers. code1 and code2 are
            // ignored here, so callers treat only a null token as failure.
            HTTPUtility.EXECUTE<LicenseToken>(Url + "authenticate", string.Empty, "POST", "application/json", new Dictionary<string, string>(), out licenseToken, out code1, out code2);
            return licenseToken;
        }
    }
}
