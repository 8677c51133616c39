/*
 * Returns sync log rows by running a fixed stored procedure and sending its result table back as a
 * JSON array.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace VelvaTo.SQLServer.Controllers.Web
{
    public class SyncLogsController : ApiController
    {
        private readonly VelvaTo.SQLServer.Interfaces.ISmartApp _smartApp;

        public SyncLogsController()
        {
            _smartApp = VelvaTo.SQLServer.Shared.SmartApp;
        }

        public SyncLogsController(VelvaTo.SQLServer.Interfaces.ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        [Route("v2/Framework/SyncLogs")]
        [HttpGet]
        [ResponseType(typeof(JObject))]
        public HttpResponseMessage V2Get()
        {
            var dtbl = new VelvaTo.SQLServer.Utilities.SQLUtility(_smartApp)
                .GetDataTable("EXEC [Framework].[sp_Common_Get_SyncLogs]");
            // The table is serialized and then parsed again, so that each row becomes an object in
            // a JArray rather than the raw DataTable being written.
            string query_result = JsonConvert.SerializeObject(dtbl);
            return Request.CreateResponse(HttpStatusCode.OK, JArray.Parse(query_result));
        }
    }
}
