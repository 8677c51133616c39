/*
 * Serves an anonymous GET App/Health endpoint that checks whether the database behind the shared
 * app answers within five seconds. It replies 200 with a small status object when the check
 * succeeds and 503 with an error body otherwise.
 */
using VelvaTo.Core.Interfaces;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using GalroVan.Universal.SelfHost;

namespace GalroVan.Universal.SelfHost.Controllers.Web
{
    public class AppController : ApiController
    {
        private readonly ISmartApp mSmartApp;
        private static readonly TimeSpan HealthCheckTimeout = TimeSpan.FromSeconds(5);

        public AppController()
        {
            // Takes whatever app Program.Config stored in Shared, so a controller built before
            // that assignment holds null here.
            mSmartApp = Shared.SmartApp;
        }

        public AppController(ISmartApp smartApp)
        {
            mSmartApp = smartApp;
        }

        /// <summary>
        /// Retrieve the API health status.
        /// </summary>
        [Route("App/Health")]
        [HttpGet]
        [AllowAnonymous]
        public async Task<HttpResponseMessage> GetHealthAsync()
        {
            // When mSmartApp is null, a null DTO is passed to the check.
            var sqlHealthCheck = await DatabaseHealth.CheckAsync(mSmartApp?.DTO, HealthCheckTimeout);

            // Any result other than true yields 503, including a null one if the check can return
            // it.
            if (sqlHealthCheck != true)
            {
                return Request.CreateResponse(HttpStatusCode.ServiceUnavailable, ApiErrors.ErpNotConnected(null));
            }

            return Request.CreateResponse(HttpStatusCode.OK, new {
                status = "ok",
                database = "connected"
            });
        }
    }
}
