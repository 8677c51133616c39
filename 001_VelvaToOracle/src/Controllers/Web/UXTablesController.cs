/*
 * Serves the UXTables route by finding a table handler by name in the application's UXTables
 * collection and forwarding reads, inserts, partial updates and deletes to it. Each action
 * lowercases tableName, takes the first entry whose EntityName equals it, and answers 404 with a
 * localized message when none matches. The handler's SmartResponse Status becomes the HTTP status;
 * on OK its Data is the body, otherwise Data must be a JToken. Post and Patch first deserialize
 * the body into the handler's Type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Interfaces.API;
using VelvaTo.Core.Shared;
using VelvaTo.Core.Utilities;
using VelvaTo.Oracle.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;


namespace VelvaTo.Oracle.Controllers.Web
{
    public class UXTablesController : ApiController, IUXTablesController
    {
        /// <summary>
        /// Source of the handler collections, set once by a constructor.
        /// </summary>
        readonly ISmartApp _smartApp;
        string _infoControllerNotFound = VelvaTo.Core.Localization.Global.InfoControllerNotFoundProvidedTableName;

        /// <summary>
        /// Falls back to the shared application instance when no ISmartApp is supplied.
        /// </summary>
        public UXTablesController()
        {
            _smartApp = Shared.SmartApp;
        }

        public UXTablesController(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        [Route("UXTables")]
        [ResponseType(typeof(List<object>))]
        [HttpGet]
        public HttpResponseMessage Get(string tableName, string WhereClause = "")
        {
            var response = new HttpResponseMessage();
            // Lowercasing applies to the requested name only: "Orders" matches an entry whose
            // EntityName is "orders", not one stored as "Orders"; a null tableName throws here.
            var controllerModel = _smartApp.SageControllers.UXTables.FirstOrDefault(c => c.EntityName == tableName.ToLower());
            if (controllerModel != null)
            {
                // WhereClause defaults to an empty string and is passed to the handler unchanged.
                SmartResponse smartResponse = controllerModel.Get(WhereClause);
                // On OK, Data must be a List<object>; any other status requires a JToken, or the
                // cast throws InvalidCastException.
                if (smartResponse.Status == HttpStatusCode.OK)
                    response = Request.CreateResponse(smartResponse.Status, (List<object>)smartResponse.Data);
                else
                    response = Request.CreateResponse(smartResponse.Status, (JToken)smartResponse.Data);
            }
            else
                response = Request.CreateResponse(HttpStatusCode.NotFound, _infoControllerNotFound);

            return response;
        }

        [Route("UXTables")]
        [HttpPost]
        [CustomAttributes.ValidateJson]
        [ResponseType(typeof(object))]
        public HttpResponseMessage Post(string tableName, object entity)
        {
            var response = new HttpResponseMessage();
            var controllerModel = _smartApp.SageControllers.UXTables.FirstOrDefault(c => c.EntityName == tableName.ToLower());
            if (controllerModel != null)
            {
                // The body is round-tripped through its JSON text so it binds to the handler's
                // runtime Type instead of staying a plain object.
                var model = JsonConvert.DeserializeObject(entity.ToString(), controllerModel.Type);
                SmartResponse smartResponse = controllerModel.Post(model);

                if (smartResponse.Status == HttpStatusCode.OK)
                    response = Request.CreateResponse(smartResponse.Status, smartResponse.Data);
                else
                    response = Request.CreateResponse(smartResponse.Status, (JToken)smartResponse.Data);
            }
            else
                response = Request.CreateResponse(HttpStatusCode.NotFound, _infoControllerNotFound);
            return response;
        }

        [ResponseType(typeof(object))]
        [CustomAttributes.ValidateJson]
        [Route("UXTables")]
        [HttpPatch]
        public HttpResponseMessage Patch(string tableName, object entity)
        {
            var response = new HttpResponseMessage();
            var controllerModel = _smartApp.SageControllers.UXTables.FirstOrDefault(c => c.EntityName == tableName.ToLower());
            if (controllerModel != null)
            {
                // Reuses the body when it already arrived as a JObject; otherwise parses its text.
                JObject addParamsModel = entity as JObject ?? JObject.Parse(entity.ToString());
                SmartResponse smartResponse;
                // The body's property names are handed to UxWriteColumns.Use, and the disposable
                // it returns stays alive across deserialization and Patch, so both run inside that
                // scope.
                using (VelvaTo.Core.Utilities.UxWriteColumns.Use(addParamsModel.Properties().Select(_ => _.Name)))
                {
                    var m = JsonConvert.DeserializeObject(addParamsModel.ToString(), controllerModel.Type);
                    smartResponse = controllerModel.Patch(m);
                }

                if (smartResponse.Status == HttpStatusCode.OK)
                    response = Request.CreateResponse(smartResponse.Status, smartResponse.Data);
                else
                    response = Request.CreateResponse(smartResponse.Status, (JToken)smartResponse.Data);
            }
            else
                response = Request.CreateResponse(HttpStatusCode.NotFound, _infoControllerNotFound);
            return response;
        }

        [Route("UXTables/{ID}")]
        [HttpDelete]
        [CustomAttributes.ValidateJson]
        public HttpResponseMessage Delete(string tableName, long ID)
        {
            var response = new HttpResponseMessage();
            var controllerModel = _smartApp.SageControllers.UXTables.FirstOrDefault(c => c.EntityName == tableName.ToLower());
            if (controllerModel != null)
            {
                SmartResponse smartResponse = controllerModel.Delete(ID);

                // A successful delete sends an empty string body rather than the handler's Data.
                if (smartResponse.Status == HttpStatusCode.OK)
                    response = Request.CreateResponse(smartResponse.Status, "");
                else
                    response = Request.CreateResponse(smartResponse.Status, (JToken)smartResponse.Data);
            }
            else
                response = Request.CreateResponse(HttpStatusCode.NotFound, _infoControllerNotFound);
            return response;
        }
    }
}
