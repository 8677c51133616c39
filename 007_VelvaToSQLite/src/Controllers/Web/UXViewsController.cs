/*
 * Exposes a read-only HTTP endpoint for UX views. GET requests go to the per-view controller
 * registered in the app's SageControllers.UXViews list, and its SmartResponse is converted into an
 * HttpResponseMessage. A view name with no registered controller gets 404 with the same localized
 * message the tables endpoint uses.
 */
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Interfaces.API;
using VelvaTo.Core.Localization;
using VelvaTo.SQLite.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace VelvaTo.SQLite.Controllers.Web
{  
    public class UXViewsController : ApiController, IUXViewsController
    {   
        private readonly ISmartApp _smartApp;
        private string infoControllerNotFoundProvidedTableName = Global.InfoControllerNotFoundProvidedTableName;

        public UXViewsController()
        {
            _smartApp = Shared.SmartApp;
        }

        public UXViewsController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        [Route("UXViews")]
        [HttpGet]
        
        public HttpResponseMessage Get(string ViewName, string WhereClause = "")
        {
            HttpResponseMessage returnMessage = null;
            
             // As with tables, only the requested name is lowercased, so a view is found only when
             // its EntityName is stored in lowercase. When nothing matches, controller is left
             // null.
             var controller = _smartApp.SageControllers.UXViews.FirstOrDefault(s => s.EntityName == ViewName.ToLower());
            if (controller != null)
            {
                // The optional WhereClause is passed to the view controller unchanged and is an
                // empty string when the query omits it.
                var result = controller.Get(WhereClause);
                if (result.Status == HttpStatusCode.OK)
                {
                    returnMessage = Request.CreateResponse(result.Status, (List<object>)result.Data);
                }
                else
                {
                    returnMessage = Request.CreateResponse(result.Status, (JToken)result.Data);
                }
            }
            else
            {
                returnMessage = Request.CreateResponse(HttpStatusCode.NotFound, infoControllerNotFoundProvidedTableName);
            }

            return returnMessage;
        }
    }
}
