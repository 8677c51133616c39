/*
 * Deletes a payment on HTTP DELETE v1/Payment/{ID}. The ID is bound as a short and handed to the
 * Payment Sage controller of the ISmartApp, whose SmartResponse status and JToken data are
 * returned as the reply.
 */
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Interfaces.API;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using Swashbuckle.Swagger.Annotations;
using VelvaTo.XD.Interfaces;

namespace VelvaTo.XD.Controllers.Web
{
    public class PaymentController : ApiController , IPaymentController
    {
        private readonly ISmartApp SmartApp;

        public PaymentController()
        {
            // Falls back to Shared.SmartApp when no ISmartApp is supplied.
            this.SmartApp = Shared.SmartApp;
        }
        public PaymentController(ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
        }

        [Route("v1/Payment/{ID}")]
        [SwaggerOperation(OperationId = "DeletePayment")]
        [HttpDelete]
        public HttpResponseMessage Delete(short ID)
        {
            SmartResponse objJson = this.SmartApp.SageControllers.Payment.Delete(ID);
            return Request.CreateResponse(objJson.Status, (JToken)objJson.Data);
        }
    }
}
