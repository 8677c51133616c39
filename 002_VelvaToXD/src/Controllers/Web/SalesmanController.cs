/*
 * Deletes a salesman on HTTP DELETE v1/Salesman/{ID}. The double ID is passed to the Salesman Sage
 * controller held by the ISmartApp, and the reply carries that controller's SmartResponse status
 * and JToken data.
 */
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Interfaces.API;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Controllers.Sage;
using VelvaTo.Core.Helpers;
using VelvaTo.Core.Enums;
using VelvaTo.XD.CustomAttributes;
using Swashbuckle.Swagger.Annotations;
using VelvaTo.XD.Interfaces;

namespace VelvaTo.XD.Controllers.Web
{
    public class SalesmanController : ApiController, ISalesmanController
    {
        private readonly ISmartApp SmartApp;

        public SalesmanController()
        {
            // Without an argument the controller uses Shared.SmartApp; the overload accepts
            // another ISmartApp.
            this.SmartApp = Shared.SmartApp;
        }
        public SalesmanController(ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
        }

        [Route("v1/Salesman/{ID}")]
        [HttpDelete]
        [SwaggerOperation(OperationId = "DeleteSalesman")]
        public HttpResponseMessage Delete(double ID)
        {
            SmartResponse objJson = this.SmartApp.SageControllers.Salesman.Delete(ID);
            return Request.CreateResponse(objJson.Status, (JToken)objJson.Data);
        }
    }
}
