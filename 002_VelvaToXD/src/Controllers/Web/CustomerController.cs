/*
 * Deletes a customer on HTTP DELETE v2/Customer/{ID}. The numeric ID, bound as a double, is passed
 * to the Customer Sage controller of the ISmartApp, and that controller's SmartResponse status and
 * data become the reply unchanged.
 */
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Helpers;
using VelvaTo.Core.Interfaces.API;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Controllers.Sage;
using VelvaTo.XD.CustomAttributes;
using VelvaTo.XD.Interfaces;
using VelvaTo.XD.Utilities;
using Swashbuckle.Swagger.Annotations;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using static VelvaTo.Core.Enums.Enums;
using VelvaTo.Core.Constants;

namespace VelvaTo.XD.Controllers.Web
{
    public class CustomerController : ApiController, ICustomerController
    {
        private readonly ISmartApp SmartApp;

        public CustomerController()
        {
            // The parameterless constructor takes the shared application object; the overload
            // accepts any ISmartApp.
            this.SmartApp = Shared.SmartApp;
        }
        public CustomerController(ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
        }

        [Route("v2/Customer/{ID}")]
        [HttpDelete]
        [SwaggerOperation(OperationId = "DeleteCustomer")]
        public HttpResponseMessage V2Delete(double ID)
        {
            SmartResponse objJson = this.SmartApp.SageControllers.Customer.Delete(ID);
            // Data must be a JToken or null for this cast to succeed.
            return Request.CreateResponse(objJson.Status, (JToken)objJson.Data);
        }
    }
}
