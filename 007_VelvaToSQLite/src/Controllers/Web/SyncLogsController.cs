using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelvaTo.SQLite.Interfaces;
using VelvaTo.SQLite.Utilities;

namespace  VelvaTo.SQLite.Controllers.Web
{
	public class SyncLogsController : ApiController
	{
		private readonly ISmartApp _smartApp;
		public SyncLogsController() { _smartApp = Shared.SmartApp; }
		public SyncLogsController(ISmartApp smartApp) { _smartApp = smartApp; }

		/// <summary>
		/// Returns the sync logs table.
		/// </summary>
		/// <returns>Sync logs in JSON or content type as acceptable by client</returns>
		[ResponseType(typeof(JObject))]
		[Route("v2/Framework/SyncLogs")]
		[HttpGet] public HttpResponseMessage V2Get()
		{
			// The DataTable is serialized and reparsed so the Logs rows go out as a JSON array,
			// one object per row.
			var result = JArray.Parse(JsonConvert.SerializeObject(new SQLUtility(_smartApp).GetDataTable($"SELECT * FROM Logs", 15)));
			return Request.CreateResponse(HttpStatusCode.OK, result);
		}
	}
}
