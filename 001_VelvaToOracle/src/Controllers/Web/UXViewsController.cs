/*
 * Serves the UXViews route as a read-only lookup: it lowercases ViewName, takes the first entry in
 * the application's UXViews collection whose EntityName equals it, and passes WhereClause to that
 * view's Get. A missing view yields 404 with the same localized not-found message used for tables.
 */
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Interfaces.API;
using VelvaTo.Core.Shared;
using VelvaTo.Oracle.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace VelvaTo.Oracle.Controllers.Web
{
    public class UXViewsController : ApiController, IUXViewsController
    {
        readonly ISmartApp _smartApp;
        string _InfoControllerNotFound = VelvaTo.Core.Localization.Global.InfoControllerNotFoundProvidedTableName;

        public UXViewsController()
        {
            _smartApp = Shared.SmartApp;
        }

        public UXViewsController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        [HttpGet]
        [Route("UXViews")]
        public HttpResponseMessage Get(string ViewName, string WhereClause = "")
        {
            // Starts null because every branch below assigns it.
            HttpResponseMessage response = null;
            var controllerModel = _smartApp.SageControllers.UXViews.FirstOrDefault(c => c.EntityName == ViewName.ToLower());
            if (controllerModel != null)
            {
                var smartResponse = controllerModel.Get(WhereClause);
                // OK responses carry Data as a List<object>; other statuses require Data to be a
                // JToken, or the cast throws.
                if (smartResponse.Status == HttpStatusCode.OK)
                    response = Request.CreateResponse(smartResponse.Status, (List<object>)smartResponse.Data);
                else
                    response = Request.CreateResponse(smartResponse.Status, (JToken)smartResponse.Data);
            }
            else
                response = Request.CreateResponse(HttpStatusCode.NotFound, _InfoControllerNotFound);
            return response;
        }
    }
}
