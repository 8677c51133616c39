/*
 * Serves license data read from the app's licensing component over two GET routes. One route takes
 * no name and the other takes an application name from the URL. Both return whatever the licensing
 * layer yields, unchanged, as the body.
 */
using Newtonsoft.Json.Linq;
using Swashbuckle.Swagger.Annotations;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace VelvaTo.SQLServer.Controllers.Web
{
    public class LicenseDataController : ApiController
    {
        private readonly VelvaTo.SQLServer.Interfaces.ISmartApp _smartApp;

        public LicenseDataController()
        {
            _smartApp = VelvaTo.SQLServer.Shared.SmartApp;
        }

        public LicenseDataController(VelvaTo.SQLServer.Interfaces.ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        [Route("v2/Framework/LicenseData")]
        [ResponseType(typeof(JObject))]
        [HttpGet]
        public HttpResponseMessage V2Get()
        {
            // No name is passed here, so the licensing component chooses which application's data
            // to return.
            return Request.CreateResponse(HttpStatusCode.OK, _smartApp.Licensing.GetLocalLicenseData());
        }

        /// <summary>
        /// Get license data by application name.
        /// </summary>
        [SwaggerOperation(OperationId = "GetFrameworkLicenseData")]
        [ResponseType(typeof(JObject))]
        [HttpGet]
#pragma warning disable MSW002, MSP008
        [Route("v2/Framework/LicenseData/{appName}")]
        public HttpResponseMessage V2Get(string appName)
#pragma warning restore MSW002, MSP008
        {
            // Always replies 200 OK, even when the licensing layer finds nothing for the given
            // name.
            return Request.CreateResponse(HttpStatusCode.OK, _smartApp.Licensing.GetLocalLicenseData(appName));
        }
    }
}
