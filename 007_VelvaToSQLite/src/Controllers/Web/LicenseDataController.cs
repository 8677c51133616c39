using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Swashbuckle.Swagger.Annotations;
using VelvaTo.Core.Models;
using VelvaTo.SQLite.Interfaces;

namespace VelvaTo.SQLite.Controllers.Web
{
    /// <summary>
    /// Read-only endpoints that report local license data, either for this application or for a
    /// named one.
    /// </summary>
    public class LicenseDataController : ApiController
    {
        private readonly ISmartApp _smartApp;
        /// <summary>
        /// The parameterless constructor uses the shared app instance; the second one lets a caller
        /// pass an ISmartApp in.
        /// </summary>
        public LicenseDataController() { _smartApp = Shared.SmartApp; }
        public LicenseDataController(ISmartApp smartApp) { _smartApp = smartApp; }

        /// <summary>Returns the license data for the application.</summary>
        /// <returns>License data returned as JSON.</returns>
        [ResponseType(typeof(JObject))]
        [Route("v2/Framework/LicenseData")]
        [HttpGet] public HttpResponseMessage V2Get()
        {
            // The status is always OK, whatever the licensing lookup returns.
            return Request.CreateResponse(HttpStatusCode.OK, _smartApp.Licensing.GetLocalLicenseData());
        }

        /// <summary>Returns the license data for the application provided.</summary>
        /// <param name="appName">The name of the app for which to return license data. e.g. GalroVanSQlite</param>
        /// <returns>License data returned as JSON.</returns>
        [SwaggerOperation(OperationId = "GetFrameworkLicenseData")]
        [ResponseType(typeof(JObject))]
        [Route("v2/Framework/LicenseData/{appName}")]
        [HttpGet] public HttpResponseMessage V2Get(string appName)
        {
            // The route segment goes straight to the lookup, and the status is OK whatever comes
            // back.
            return Request.CreateResponse(HttpStatusCode.OK, _smartApp.Licensing.GetLocalLicenseData(appName));
        }
    }
}
