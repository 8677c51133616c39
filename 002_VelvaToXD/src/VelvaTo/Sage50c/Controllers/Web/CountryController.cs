/*
 * A Web API controller exposing Country endpoints under v2. The get, post and patch actions
 * forward to Get, Post and Patch, while delete calls the Sage country controller and returns its
 * status and data.
 */
namespace VelvaTo.Sage50c.Controllers.Web
{
    using Core.Models;
    using Core.Utilities;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using VelvaTo.Core.Controllers;
    using VelvaTo.Core.CustomAttributes;
    using VelvaTo.XD;
    using VelvaTo.XD.CustomAttributes;
    using VelvaTo.XD.Interfaces;
    using Swashbuckle.Swagger.Annotations;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Web.Http;
    using System.Web.Http.Description;
    using static VelvaTo.Core.Localization.Global;
    using Models = Core.Models;

    public partial class CountryController : ApiController
    {
        readonly ISmartApp SmartApp;

        /// <summary>
        /// Takes the ISmartApp from Shared, which must be set before requests arrive.
        /// </summary>
        public CountryController()
        {
            SmartApp = Shared.SmartApp;
        }


        public CountryController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
        }


        #region "V2 XML Operations"

        // GET v2/Country
        [Route("v2/Country")]
        [HttpGet]
        [ResponseType(typeof(List<Country>))]
        public HttpResponseMessage V2Get()
        {
            return Get();
        }


        // GET v2/Country/{ID}
        [Route("v2/Country/{ID}")]
        [HttpGet]
        [ResponseType(typeof(Country))]
        [SwaggerOperation(OperationId = "GetCountryv2")]
        public HttpResponseMessage V2Get(string ID)
        {
            // The explicit OperationId gives this overload its own Swagger operation name,
            // separate from the list action.
            return Get(ID);
        }


        // POST v2/Country
        [Route("v2/Country")]
        [HttpPost]
        [ValidateJson]
        [ResponseType(typeof(Country))]
        [BodySchema(typeof(Country))]
        public HttpResponseMessage V2Post([FromBody] JObject Obj)
        {
            // ValidateJson and BodySchema apply to this v2 route; the JObject body is passed on as
            // received.
            return Post(Obj);
        }


        // PATCH v2/Country/{ID}
        [Route("v2/Country/{ID}")]
        [HttpPatch]
        [ValidateJson]
        [ResponseType(typeof(Country))]
        [SwaggerOperation(OperationId = "V2PatchCountry")]
        [BodySchema(typeof(Country))]
        public HttpResponseMessage V2Patch(string ID, [FromBody] JObject Obj)
        {
            // The ID stays a string and is passed with the body to Patch.
            return Patch(ID, Obj);
        }


        // DELETE v2/Country/{ID}
        [Route("v2/Country/{ID}")]
        [HttpDelete]
        [SwaggerOperation(OperationId = "DeleteCountry")]
        public HttpResponseMessage V2Delete(string ID)
        {
            // The SmartResponse from Delete supplies both the HTTP status and the payload.
            SmartResponse response = SmartApp.SageControllers.Country.Delete(ID);
            // The cast needs Data to be a JToken or null; any other runtime type throws
            // InvalidCastException.
            return Request.CreateResponse(response.Status, (JToken)response.Data);
        }

        #endregion
    }
}
