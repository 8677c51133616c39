/*
 * Deletes a currency on HTTP DELETE v1/Currency/{ID}. The string ID goes straight to the Currency
 * Sage controller held by the ISmartApp, and the SmartResponse it returns supplies both the HTTP
 * status and the body.
 */
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Interfaces.API;
using Swashbuckle.Swagger.Annotations;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.Core.Helpers;
using VelvaTo.XD.Controllers;
using VelvaTo.XD.Controllers.Sage;
using VelvaTo.XD.CustomAttributes;
using static VelvaTo.Core.Enums.Enums;
using VelvaTo.XD.Interfaces;

namespace VelvaTo.XD.Controllers.Web
{
    public class CurrencyController : ApiController, ICurrencyController
    {
        private readonly ISmartApp SmartApp;

        public CurrencyController()
        {
            // With no arguments the controller binds to Shared.SmartApp; the other constructor
            // takes an explicit ISmartApp instead.
            this.SmartApp = Shared.SmartApp;
        }
        public CurrencyController(ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
        }

        [Route("v1/Currency/{ID}")]
        [SwaggerOperation(OperationId = "DeleteCurrency")]
        [HttpDelete]
        public HttpResponseMessage Delete(string ID)
        {
            SmartResponse objJson = this.SmartApp.SageControllers.Currency.Delete(ID);
            // Data is cast to JToken, so the Sage call must return a JToken or null as its
            // payload, or the cast throws.
            return Request.CreateResponse(objJson.Status, (JToken)objJson.Data);
        }
    }
}
