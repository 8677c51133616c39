/*
 * Serves a GET endpoint that passes the optional assembly and enum name filters to the core enum
 * lookup and turns its SmartResponse into an HTTP reply with the same status.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.CustomAttributes;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLite.Interfaces;

namespace VelvaTo.SQLite.Controllers.Web
{
	public class EnumController : ApiController
	{
		private readonly ISmartApp _smartApp;
		public EnumController() { _smartApp = Shared.SmartApp; }
		public EnumController(ISmartApp smartApp) { _smartApp = smartApp; }

		/// <summary>Returns a list of enums for the developer.</summary>
		/// <returns>A list of all the public enums in the assembly.</returns>
		[ResponseType(typeof(List<ExternalEnum>))]
		[Route($"GetEnums")]
		[HttpGet] public HttpResponseMessage GetEnums(string AssemblyName = "", string EnumName = "")
		{
			HttpResponseMessage response = null;
			SmartResponse smartResponse = Core.Controllers.EnumController.GetEnums(AssemblyName, EnumName);

			// The payload type depends on the status: on OK it is cast to List<ExternalEnum>,
			// otherwise it is read as JToken, so the core call must set Data to match its Status.
			if (smartResponse.Status == HttpStatusCode.OK) response = Request.CreateResponse(smartResponse.Status, (List<ExternalEnum>)smartResponse.Data);
			else response = Request.CreateResponse(smartResponse.Status, (JToken)smartResponse.Data);

			return response;
		}
	}
}
