/*
 * Accepts a posted query and runs it only when SQLUtility judges it a valid select statement,
 * returning the resulting table. Rejected queries are logged and answered as forbidden, and any
 * exception is logged and answered as a failed post. All three paths fill one SmartResponse, whose
 * status and data become the HTTP reply.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Web.Http;
using VelvaTo.Core.CustomAttributes;
using VelvaTo.Core.Interfaces.API;
using VelvaTo.Core.Models;
using VelvaTo.Core.Models.BodySchemas;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLite.CustomAttributes;
using VelvaTo.SQLite.Utilities;

namespace VelvaTo.SQLite.Controllers.Web
{
	[DisplayName("Query")]
	public class QueryController : ApiController, IQueryController
    {
        private readonly Core.Interfaces.ISmartApp _smartApp;
        public QueryController() { _smartApp = Shared.SmartApp; }
        public QueryController(Core.Interfaces.ISmartApp smartApp) { _smartApp = smartApp; }

        /// <summary>
        /// Executes a valid SQL select statement and returns the results.
        /// </summary>
        /// <returns>Result of the SQL statement supplied in the Query property</returns>
		[Route($"Query")]
        [HttpPost] 
        [ValidateJson]
        public HttpResponseMessage V2Post([FromBody] QueryModel Obj)
        {
	        var response = new SmartResponse();

	        try
	        {
				if (SQLUtility.IsValidSelectStatement(Obj.Query))
				{
					// The using declaration disposes the table when this block ends, which is
					// after OkWithoutSerializer has returned.
					using var dt = new SQLUtility(_smartApp).GetDataTable(Obj.Query); 
					response = response.OkWithoutSerializer(dt);
				}
				else
				{
					_smartApp.Logger.Info($"The following query was attempted, but the operation is not allowed: {Obj.Query}");
					response = response.PostForbidden("Query", "");
				}
	        }
	        catch (Exception exception)
	        {
				// The inner exception's message is appended only when one exists, which avoids a
				// null dereference; the client is sent only the outer message.
				_smartApp.Logger.Error("An unhandled post error occurred; " + exception.Message + "; INNER EXCEPTION: " + (exception.InnerException != null ? exception.InnerException.Message : string.Empty) + "; STACKTRACE:" + exception.StackTrace);
				response = response.PostFailed("Query", exception.Message);
	        }

	        return Request.CreateResponse(response.Status, (JToken)response.Data);
        }
    }
}
