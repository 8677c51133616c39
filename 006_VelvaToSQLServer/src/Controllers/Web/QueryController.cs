/*
 * Accepts a SQL statement in the request body and runs it only if the read-only validator accepts
 * it. The resulting table is returned as JSON. Rejected statements are logged and answered as
 * forbidden, and any exception is logged and answered as a failure. All outcomes pass through one
 * response object, whose status and data form the reply.
 */
using Newtonsoft.Json.Linq;
using VelvaTo.Core.CustomAttributes;
using VelvaTo.Core.Interfaces.API;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using System;
using System.Net.Http;
using System.Web.Http;

namespace VelvaTo.SQLServer.Controllers.Web
{
	[System.ComponentModel.DisplayName("Query")]
	public class QueryController : ApiController, IQueryController
	{
		private readonly VelvaTo.Core.Interfaces.ISmartApp _smartApp;

		public QueryController()
		{
			_smartApp = VelvaTo.SQLServer.Shared.SmartApp;
		}

		public QueryController(VelvaTo.Core.Interfaces.ISmartApp smartApp)
		{
			_smartApp = smartApp;
		}

		[Route("Query")]
		[HttpPost]
		[VelvaTo.SQLServer.CustomAttributes.ValidateJson]
		public HttpResponseMessage V2Post([FromBody] QueryModel Obj)
		{
			var response = new SmartResponse();
			try
			{
				System.Data.DataTable dtbl = null;
				// TryExecute calls the callback only for statements it accepts. The table is
				// assigned inside the lambda, so it stays null when the statement is rejected.
				var isAble = VelvaTo.Core.Utilities.ReadOnlySqlValidator.TryExecute(Obj.Query, (sql) =>
				{
					dtbl = new VelvaTo.SQLServer.Utilities.SQLUtility(_smartApp).GetDataTable(sql);
				});
				if (isAble)
				{
					// The table is disposed once OkWithoutSerializer has converted it into the
					// response data.
					using (dtbl)
					{
						response = response.OkWithoutSerializer(dtbl);
					}
				}
				else
				{
					_smartApp.Logger.Info("Unable to run SQL query with the following statement: " + Obj.Query);
					response = response.PostForbidden("post_query_failed", "Read query is forbidden.");
				}
			}
			catch (Exception e)
			{
				// Logs the message, the inner message when present, and the stack trace in a
				// single line.
				_smartApp.Logger.Error("FATAL ERROR CatchAll " + e.Message + " " + (e.InnerException != null ? e.InnerException.Message : string.Empty) + " " + e.StackTrace);
				response = response.PostFailed("post_query_failed", e.Message);
			}

			// Every branch leaves JSON-token data, so one cast covers success, forbidden and
			// failure replies.
			return Request.CreateResponse(response.Status, (JToken)response.Data);
		}
	}
}
