/*
 * Answers GET LocalityCode by forwarding filter values to the LocalityCode Sage controller and
 * turning its SmartResponse into the HTTP reply. A successful call returns a typed list body, and
 * any other status returns a JSON error body.
 */
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Utilities;
using VelvaTo.XD.Interfaces;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace VelvaTo.XD.Controllers.Web
{
    public class LocalityCodeController : ApiController
    {
        private readonly ISmartApp SmartApp;

        public LocalityCodeController()
        {
            this.SmartApp = Shared.SmartApp;
        }
        public LocalityCodeController(ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
        }

        [Route("LocalityCode")]
        [ResponseType(typeof(List<Core.Models.LocalityCode>))]
        [HttpGet]
        public HttpResponseMessage Get(long LocalityID = -1, string CountryID = "", string ProvinceID = "", string LocalityName = "", string PostalCode = "", string StreetCode = "")
        {
            HttpResponseMessage response = null;
            // A LocalityID of -1, the default, means no ID filter and is sent as an empty string.
            // For example, LocalityID 42 is sent as "42".
            SmartResponse objJson = this.SmartApp.SageControllers.LocalityCode.Get(LocalityID == -1 ? string.Empty : LocalityID.ToString(), CountryID, LocalityName, null);
            // On OK the Data is expected to be a List<LocalityCode>, while any other status
            // carries a JToken; each branch casts to match, and a mismatched payload makes the
            // cast throw.
            if (objJson.Status == HttpStatusCode.OK)
            {
                response = Request.CreateResponse(objJson.Status, (List<Core.Models.LocalityCode>)objJson.Data);
            }
            else
            {
                response = Request.CreateResponse(objJson.Status, (JToken)objJson.Data);
            }
            return response;
        }
    }
}
