/*
 * Exposes HTTP GET, POST, PATCH and DELETE on the UXTables route. Each action looks up, in the
 * smart app's UXTables list, a controller whose EntityName equals the lowercased tableName and
 * forwards the call to it. It then turns that controller's SmartResponse into an
 * HttpResponseMessage with the same status. When no controller matches, it answers 404 with a
 * fixed message.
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
using System.Web.Http;
using System.Web.Http.Description;
using VelvaTo.Core.Interfaces;
using ISmartApp = VelvaTo.SQLServer.Interfaces.ISmartApp;
using VelvaTo.Core.Models.Exceptions;

namespace VelvaTo.SQLServer.Controllers.Web
{
    /// Web Controllers are to be called from within the network.
    /// Web Api controllers Get, Post patch, etc requests from the existing SQL Server DBMS that the app connects to
    public class UXTablesController : ApiController, IUXTablesController
    {
        private readonly ISmartApp _smartApp;

        public UXTablesController()
        {
            // Parameterless construction takes the app from Shared.SmartApp, so that must be set
            // before such a controller is created; the other constructor lets callers pass an app
            // in.
            _smartApp = Shared.SmartApp;
        }

        public UXTablesController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        /// <summary>
        /// Body of every 404 reply in this class, sent when no entity controller matches the given
        /// table name.
        /// </summary>
        private string responseMessage = Global.InfoControllerNotFoundProvidedTableName;

        [ResponseType(typeof(List<object>))]
        [Route("UXTables")]
        [HttpGet]
        public HttpResponseMessage Get(string tableName, string WhereClause = "")
        {
            HttpResponseMessage result = null;
            // tableName must not be null, since ToLower is called on it. The lookup only matches
            // controllers whose EntityName is already lowercase, so "Orders" finds "orders" but
            // never "Orders", and the first match wins.
            var controller = _smartApp.SageControllers.UXTables.FirstOrDefault(c => c.EntityName == tableName.ToLower());

            if (controller != null)
            {
                var response = controller.Get(WhereClause);

                // On OK the data must be a List<dynamic>, and on any other status a JToken; any
                // other shape makes the cast throw.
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


        [Route("UXTables")]
        [HttpPost]
        [ValidateJson]
        [ResponseType(typeof(object))]
        public HttpResponseMessage Post(string tableName, object entity)
        {
            HttpResponseMessage result = null;
            var controller = _smartApp.SageControllers.UXTables.FirstOrDefault(c => c.EntityName == tableName.ToLower());

            if (controller != null)
            {
                // The untyped body is turned back into JSON text and deserialized into the entity
                // controller's own Type, so binding to the concrete entity class happens here, per
                // table.
                var response = controller.Post(JsonConvert.DeserializeObject(entity.ToString(), controller.Type));
                // Unlike Get, an OK reply passes Data through without a cast.
                result = (response.Status == HttpStatusCode.OK)
                    ? Request.CreateResponse(response.Status, response.Data)
                    : Request.CreateResponse(response.Status, (JToken)response.Data);
            }
            else
            {
                result = Request.CreateResponse(HttpStatusCode.NotFound, responseMessage);

            }

        
            return result;
        }

        [ResponseType(typeof(object))]
        [Route("UXTables")]
        [HttpPatch]
        [ValidateJson]
        public HttpResponseMessage Patch(string tableName, object entity)
        {
            HttpResponseMessage result = null;
            var controller = _smartApp.SageControllers.UXTables.FirstOrDefault(c => c.EntityName == tableName.ToLower());

            if (controller != null)
            {
                // A body already bound as a JObject is used as is; anything else is reparsed from
                // its text, which must be a JSON object.
                var entityJObject = entity as JObject ?? JObject.Parse(entity.ToString());
                SmartResponse response = null;
                // The names of the properties actually sent are handed to UxWriteColumns.Use, e.g.
                // ID and Name for {"ID":5,"Name":"x"}. Patch runs inside that using, so the scope
                // is active for the call and is disposed right after, even if Patch throws.
                using (UxWriteColumns.Use(entityJObject.Properties().Select(cp => cp.Name)))
                {
                    response = controller.Patch(JsonConvert.DeserializeObject(entityJObject.ToString(), controller.Type));

                }
                result = (response.Status == HttpStatusCode.OK)
                    ? Request.CreateResponse(response.Status, response.Data)
                    : Request.CreateResponse(response.Status, (JToken)response.Data);
            }
            else
            {
                result = Request.CreateResponse(HttpStatusCode.NotFound, responseMessage);
            }
            return result;
        }


        [Route("UXTables/{ID}")]
        [HttpDelete]
        [ValidateJson]
        public HttpResponseMessage Delete(string tableName, long ID)
        {
            HttpResponseMessage result = null;
            var controller = _smartApp.SageControllers.UXTables.FirstOrDefault(c => c.EntityName == tableName.ToLower());

            if (controller != null)
            {
                var response = controller.Delete(ID);
                // A successful delete answers with an empty string body and ignores any Data the
                // controller returned.
                result = (response.Status == HttpStatusCode.OK)
                    ? Request.CreateResponse(response.Status, "")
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
