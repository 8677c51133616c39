/*
 * Exposes a read-only GET on the UXViews route. It finds, in the smart app's UXViews list, a
 * controller whose EntityName equals the lowercased view name and passes the optional where clause
 * to it. The result comes back with that controller's status, or as 404 with a fixed message when
 * nothing matches.
 */
using VelvaTo.Core.Interfaces.API;
using VelvaTo.Core.Localization;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLServer.CustomAttributes;
using VelvaTo.SQLServer.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Web.Http;
using VelvaTo.Core.Interfaces;
using ISmartApp = VelvaTo.SQLServer.Interfaces.ISmartApp;

namespace VelvaTo.SQLServer.Controllers.Web
{
    /// Web Controllers are to be called from within the network.
    /// Web Api controllers Get, Post patch, etc requests from the existing SQL Server DBMS
    public class UXViewsController : ApiController, IUXViewsController
    {

        private readonly ISmartApp _smartApp;

        /// <summary>
        /// Body of the 404 reply sent when no view controller matches.
        /// </summary>
        private string responseMessage = Global.InfoControllerNotFoundProvidedTableName;

        /// <summary>
        /// Without an argument the app comes from Shared.SmartApp, which must already be set.
        /// </summary>
        public UXViewsController()
        {
            _smartApp = Shared.SmartApp;
        }


        public UXViewsController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        /// <summary>
        /// Gets a json list of the items in the View
        /// </summary>        
        [Route("UXViews")]
        [HttpGet]
        public HttpResponseMessage Get(string ViewName, string WhereClause = "")
        {
            HttpResponseMessage result = null;
            // ViewName must not be null; EntityName has to be stored lowercase to match, and the
            // first match is used.
            var controller = _smartApp.SageControllers.UXViews.FirstOrDefault(c => c.EntityName == ViewName.ToLower());
            if (controller != null)
            {
                // WhereClause defaults to an empty string and is passed through unchanged.
                var response = controller.Get(WhereClause);

                // On OK, Data must be a List<dynamic>, and on any other status a JToken, or the
                // cast throws.
                result = (response.Status == HttpStatusCode.OK)
                    ? Request.CreateResponse(response.Status, (List<dynamic>)response.Data)
                    : Request.CreateResponse(response.Status, (JToken)response.Data);
            }
            else
            {
                result = Request.CreateResponse(HttpStatusCode.NotFound, responseMessage);
                
            }
            return result;
        }
    }
}
