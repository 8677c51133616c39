/*
 * Exposes deleting a family by ID over HTTP, passing the result's status and data straight back.
 */
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Interfaces.API;
using VelvaTo.XD.Data.SageDataObject300;
using VelvaTo.XD.Data.SmartApp;
using VelvaTo.XD.Data.SmartApp.DBModel;
using VelvaTo.XD.Interfaces;
using Swashbuckle.Swagger.Annotations;
using System.Net.Http;
using System.Web.Http;

namespace VelvaTo.XD.Controllers.Web
{
	public class FamilyController : ApiController, IFamilyController
    {
        private readonly ISmartApp SmartApp;

        public FamilyController()
        {
            SmartApp = Shared.SmartApp;
        }
        public FamilyController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }

        [HttpDelete]
        [Route("v1/Family/{ID}")]
        [SwaggerOperation(OperationId = "DeleteFamily")]
        public HttpResponseMessage Delete(double ID)
        {
            var result = SmartApp.SageControllers.Family.Delete((int)ID);
            // The dynamic cast chooses a JToken conversion at runtime from the actual type of
            // Data.
            return Request.CreateResponse(result.Status, (JToken)(dynamic)result.Data);
        }
    }
}
