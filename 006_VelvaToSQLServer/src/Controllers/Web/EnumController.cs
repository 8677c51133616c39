/*
 * Serves a GET endpoint that looks up enum definitions by optional assembly and enum name through
 * the core enum controller. The outcome's status code decides how its data is cast before it is
 * written into the HTTP response.
 */
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;


namespace VelvaTo.SQLServer.Controllers.Web
{
	public class EnumController : ApiController
	{
		private readonly VelvaTo.SQLServer.Interfaces.ISmartApp _smartApp;

		/// <summary>
		/// Parameterless constructor used by Web API; it falls back to the process-wide shared app
		/// instance.
		/// </summary>
		public EnumController()
		{
			_smartApp = VelvaTo.SQLServer.Shared.SmartApp;
		}

		public EnumController(VelvaTo.SQLServer.Interfaces.ISmartApp smartApp)
		{
			_smartApp = smartApp;
		}

		[Route("GetEnums")]
		[HttpGet]
		[ResponseType(typeof(List<ExternalEnum>))]
		public HttpResponseMessage GetEnums(string AssemblyName = "", string EnumName = "")
		{
			HttpResponseMessage response = null;

			var result = Core.Controllers.EnumController.GetEnums(AssemblyName, EnumName);

			// On OK the data must be an enum list, otherwise a JSON token; a mismatched payload
			// throws an invalid cast exception.
			if (result.Status == HttpStatusCode.OK)
			{
				response = Request.CreateResponse(result.Status, (List<ExternalEnum>)result.Data);
			}
			else
			{
				response = Request.CreateResponse(result.Status, (JToken)result.Data);
			}

			return response;
		}

	}
}
