/*
 * Exposes generic HTTP read, create, update and delete endpoints for UX tables. Each action finds
 * the per-table controller in the app's SageControllers.UXTables list by entity name, forwards the
 * call, and turns the returned SmartResponse into an HttpResponseMessage. On OK the data is sent
 * as is; on any other status the data is sent as a JToken. A table name with no registered
 * controller gets 404 with a localized message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Interfaces.API;
using VelvaTo.SQLite.CustomAttributes;
using VelvaTo.SQLite.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using VelvaTo.Core.Localization;
using VelvaTo.Core.Utilities;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace VelvaTo.SQLite.Controllers.Web
{  
    public class UXTablesController : ApiController, IUXTablesController
    {   
        private readonly ISmartApp _smartApp;
        /// <summary>
        /// Localized text used as the body of every 404 reply when no controller matches the table
        /// name.
        /// </summary>
        private string infoControllerNotFoundProvidedTableName = Global.InfoControllerNotFoundProvidedTableName;
        /// <summary>
        /// The parameterless form takes the app instance from Shared.SmartApp, so the controller
        /// can be created without arguments; the other constructor lets a caller supply the
        /// instance directly.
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
        [HttpGet]      
        [ResponseType(typeof(List<object>))]
        public HttpResponseMessage Get(string tableName, string WhereClause = "")
        {
            HttpResponseMessage returnMessage = null;

             // Only the requested name is lowercased, not EntityName, so an entity matches only if
             // its name is stored in lowercase: "Customers" finds an entity named "customers".
             // FirstOrDefault returns null when nothing matches, which leads to the 404 branch.
             var controller = _smartApp.SageControllers.UXTables.FirstOrDefault(s => s.EntityName == tableName.ToLower());

            if (controller != null)
            {
                var result = controller.Get(WhereClause);
                if (result.Status == HttpStatusCode.OK)
                {
                    // On success the data is cast to List<object> to match the declared response
                    // type.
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

        [Route("UXTables")]
        [ValidateJson]
        [HttpPost]
        [ResponseType(typeof(object))]
        public HttpResponseMessage Post(string tableName, object entity)
        {
            HttpResponseMessage returnMessage = null;

          var controller = _smartApp.SageControllers.UXTables.FirstOrDefault(s => s.EntityName == tableName.ToLower());

            if (controller != null)
            {
                // The body arrives as an untyped object, so it is written back to JSON text and
                // then deserialized into the table controller's entity Type before the insert.
                var result = controller.Post(JsonConvert.DeserializeObject(entity.ToString(), controller.Type));
                
                if (result.Status == HttpStatusCode.OK)
                {
                    returnMessage = Request.CreateResponse(result.Status, result.Data);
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
            [ResponseType(typeof(object))]
        [Route("UXTables")]
        [HttpPatch]
        [ValidateJson]
        public HttpResponseMessage Patch(string tableName, object entity)
        {
            HttpResponseMessage returnMessage = null;

            var controller = _smartApp.SageControllers.UXTables.FirstOrDefault(s => s.EntityName == tableName.ToLower());

            if (controller != null)
            {
                // Uses the body directly when model binding already produced a JObject; otherwise
                // it parses the body's string form.
                var jObj = entity as JObject ?? JObject.Parse(entity.ToString());

                SmartResponse result;
                // The names of the properties present in the body are handed to UxWriteColumns
                // only for the duration of this using block. For example, {"Name":"x","Age":3}
                // gives Name and Age. The scope is disposed as soon as Patch returns or throws.
                using (UxWriteColumns.Use(jObj.Properties().Select(x => x.Name)))
                {
                    result = controller.Patch(JsonConvert.DeserializeObject(jObj.ToString(), controller.Type));
                }

                if (result.Status == HttpStatusCode.OK)
                {
                    returnMessage = Request.CreateResponse(result.Status, result.Data);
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

        [HttpDelete]
        [Route("UXTables/{ID}")]
        [ValidateJson]
        public HttpResponseMessage Delete(string tableName, long ID)
        {
            HttpResponseMessage returnMessage = null;

            var controller = _smartApp.SageControllers.UXTables.FirstOrDefault(s => s.EntityName == tableName.ToLower());

            if (controller != null)
            {
                var result = controller.Delete(ID);

                if (result.Status == HttpStatusCode.OK)
                {
                    // A successful delete replies with an empty string body instead of the result
                    // data.
                    returnMessage = Request.CreateResponse(result.Status, "");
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
