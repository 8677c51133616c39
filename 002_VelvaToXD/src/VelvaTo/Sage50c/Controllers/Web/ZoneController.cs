/*
 * A Web API controller whose one action deletes a Zone by numeric ID through the Sage zone
 * controller and returns that controller's status and data.
 */
namespace VelvaTo.Sage50c.Controllers.Web
{
    using Core.Utilities;
    using Newtonsoft.Json.Linq;
    using VelvaTo.Core.Controllers;
    using VelvaTo.Core.CustomAttributes;
    using VelvaTo.XD;
    using VelvaTo.XD.CustomAttributes;
    using VelvaTo.XD.Interfaces;
    using Swashbuckle.Swagger.Annotations;
    using System.Net.Http;
    using System.Web.Http;
    using System.Web.Http.Description;
    using static VelvaTo.Core.Localization.Global;
    using Models = Core.Models;

    public class ZoneController : ApiController
    {
        readonly ISmartApp SmartApp;

        public ZoneController()
        {
            SmartApp = Shared.SmartApp;
        }


        public ZoneController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }


        // DELETE v1/Zone/{ID}
        [Route("v1/Zone/{ID}")]
        [HttpDelete]
        [SwaggerOperation(OperationId = "DeleteZone")]
        public HttpResponseMessage Delete(short ID)
        {
            SmartResponse response = SmartApp.SageControllers.Zone.Delete(ID);
            // Data must be a JToken or null for the cast to succeed.
            return Request.CreateResponse(response.Status, (JToken)response.Data);
        }

    }
}
