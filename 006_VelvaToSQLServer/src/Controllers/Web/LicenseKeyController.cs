/*
 * Reads and sets the locally stored license key through the app's licensing component. Each GET
 * returns the stored key, either for the app's own name or for a name in the URL. POST reads a key
 * from the JSON body and checks it with the licensing verifier. Only a key that passes is saved,
 * and the reply then reuses the GET path to return the stored key.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.CustomAttributes;
using VelvaTo.Core.Models.BodySchemas;
using VelvaTo.SQLServer.CustomAttributes;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Dynamic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace VelvaTo.SQLServer.Controllers.Web
{
    public class LicenseKeyController : ApiController
    {
        private readonly VelvaTo.SQLServer.Interfaces.ISmartApp _smartApp;

        public LicenseKeyController()
        {
            _smartApp = VelvaTo.SQLServer.Shared.SmartApp;
        }

        public LicenseKeyController(VelvaTo.SQLServer.Interfaces.ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        [Route("v2/Framework/LicenseKey")]
        [HttpGet]
        [ResponseType(typeof(JObject))]
        public HttpResponseMessage V2Get()
        {
            // Uses the running app's own name rather than a caller-supplied one.
            return Request.CreateResponse(HttpStatusCode.OK, _smartApp.Licensing.GetLocalLicenseKey(_smartApp._appName));
        }

        /// <summary>
        /// Get license key by application name.
        /// </summary>
        [SwaggerOperation(OperationId = "GetFrameworkLicenseKey")]
        [Route("v2/Framework/LicenseKey/{appName}")]
        [HttpGet]
        [ResponseType(typeof(JObject))]
        public HttpResponseMessage V2Get(string appName)
        {
            return Request.CreateResponse(HttpStatusCode.OK, _smartApp.Licensing.GetLocalLicenseKey(appName));
        }

        [Route("v2/Framework/LicenseKey")]
        [HttpPost]
        [ResponseType(typeof(JObject))]
        [BodySchema(typeof(LicenseKeyInput))]
        [ValidateJson]
        public HttpResponseMessage V2Post([FromBody] JObject Obj)
        {
            try
            {
                // Object Convert
                ExpandoObjectConverter converter = new ExpandoObjectConverter();
                // The body is turned into a dynamic expando so the key can be read by member name.
                // If the licenseKey member is missing, reading it throws and the catch below
                // handles it.
                dynamic expandoObject = JsonConvert.DeserializeObject<ExpandoObject>(Obj.ToString(), converter);

                // Collect Parameter
                string licenseKey = expandoObject.licenseKey;

                var resp = _smartApp.Licensing.Verify(_smartApp._appName, licenseKey);
                // Verify returns a tuple whose first item is the verdict. A null result or a false
                // verdict answers 400 and leaves the stored key untouched.
                if (resp == null || !resp.Item1)
                {
                    return Request.CreateResponse(HttpStatusCode.BadRequest, "Invalid License Key");
                }

                // Reached only after verification succeeds, so only verified keys are stored.
                _smartApp.Licensing.SetLocalLicenseKey(_smartApp._appName, licenseKey);

                // Returns the freshly stored key for the app's own name, as the parameterless GET
                // does.
                return V2Get();
            }
            catch (Exception ex)
            {
                // The body carries the caught exception's inner exception, not the exception
                // itself.
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.InnerException);
            }
        }
    }
}
