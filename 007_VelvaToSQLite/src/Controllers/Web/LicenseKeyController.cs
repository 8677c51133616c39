using System;
using System.Dynamic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Swashbuckle.Swagger.Annotations;
using VelvaTo.Core.CustomAttributes;
using VelvaTo.Core.Models;
using VelvaTo.Core.Models.BodySchemas;
using VelvaTo.SQLite.CustomAttributes;
using VelvaTo.SQLite.Interfaces;

namespace VelvaTo.SQLite.Controllers.Web
{
    /// <summary>
    /// Reads and replaces the local license key. POST always checks the key against this
    /// application's own name.
    /// </summary>
    public class LicenseKeyController : ApiController
    {
        private readonly ISmartApp _smartApp;
        public LicenseKeyController() { _smartApp = Shared.SmartApp; }
        public LicenseKeyController(ISmartApp smartApp) { _smartApp = smartApp; }

        /// <summary>Returns the license key for the application.</summary>
        /// <returns>License key returned as JSON.</returns>
        [ResponseType(typeof(JObject))]
        [Route("v2/Framework/LicenseKey")]
        [HttpGet] public HttpResponseMessage V2Get() { return Request.CreateResponse(HttpStatusCode.OK, _smartApp.Licensing.GetLocalLicenseKey(_smartApp._appName)); }

        /// <summary>Returns the license key for the application provided.</summary>
        /// <param name="appName">The name of the app for which to return license data. e.g. GalroVanSQ</param>
        /// <returns>License key returned as JSON.</returns>
        [SwaggerOperation(OperationId = "GetFrameworkLicenseKey")]
        [ResponseType(typeof(JObject))]
        [Route("v2/Framework/LicenseKey/{appName}")]
        [HttpGet] public HttpResponseMessage V2Get(string appName) { return Request.CreateResponse(HttpStatusCode.OK, _smartApp.Licensing.GetLocalLicenseKey(appName)); }

        /// <summary>Verifies the license key supplied and stores it as the local license key of the application.</summary>
        /// <param name="Obj">Input must be in the form: {"LicenseKey":"&lt;YourLicenseKey&gt;"}</param>
        /// <returns>Same as the GET endpoint; the application license key.</returns>
        [BodySchema(typeof(LicenseKeyInput))]
        [ResponseType(typeof(JObject))]
        [Route("v2/Framework/LicenseKey")]
        [ValidateJson]
        [HttpPost] public HttpResponseMessage V2Post([FromBody] JObject Obj) {
            // Any exception, including the dynamic member reads below, becomes a 500 with the
            // inner exception as the body.
            try
            {
                var converter = new ExpandoObjectConverter();
                // The body is round-tripped into an ExpandoObject so the key can be read by name.
                // If LicenseKey is missing, the dynamic access throws and lands in the catch.
                dynamic expConvert = JsonConvert.DeserializeObject<ExpandoObject>(Obj.ToString(Formatting.None), converter);
                // A non-string LicenseKey, such as a number, fails the dynamic conversion to
                // string and also ends in the catch.
                string licKey = expConvert.LicenseKey;

                var valid = _smartApp.Licensing.Verify(_smartApp._appName, licKey);
                // A null result and a false first item both reject the key, so nothing is stored.
                if (valid == null || valid.Item1 == false) return Request.CreateResponse(HttpStatusCode.BadRequest, $"The license key you provided is not valid for {_smartApp._appName}");

                // The key is stored only after verification passes, so a rejected key never
                // replaces the current one.
                _smartApp.Licensing.SetLocalLicenseKey(_smartApp._appName, licKey);

                // The key is read back through the GET handler, so the response shows what the
                // licensing store now holds.
                return V2Get();
            }
            catch (Exception e) { return Request.CreateResponse(HttpStatusCode.InternalServerError, e.InnerException); }
        }
    }
}
