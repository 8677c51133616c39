using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Localization;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace VelvaTo.Oracle.CustomAttributes
{
    /// <summary>
    /// Answers 400 before the action runs when a JSON body does not parse.
    /// </summary>
    public class ValidateJsonAttribute : ActionFilterAttribute
    {
        private const string _mediaType = "application/json";
        public ValidateJsonAttribute()
        { }

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // Only bodies sent as application/json are checked; other content types and requests
            // without content reach the action unvalidated.
            var request = actionContext.Request;

            //Validate content-type is set to "application/json"
            if (request.Content != null && request.Content.Headers.ContentType?.MediaType == _mediaType)
            {
                //Get JSON string from content
                string json = request.Content.ReadAsStringAsync().Result;
                
                // The parsed token is discarded; only whether parsing succeeds matters.
                try
                {
                    //Use the JToken.Parse API provided by Newtonsoft JSON library to parse the input. 
                    JToken _ = JToken.Parse(json);
                }
                catch (JsonException)
                {
                    //If parsing fails. Return HTTP 400 with message background info about the issue.
                    actionContext.Response = request.CreateErrorResponse(HttpStatusCode.BadRequest, Global.ErrorInvalidJSONFormat);
                    // Setting Response and returning skips the action.
                    return;
                }
            }

            base.OnActionExecuting(actionContext);
        }
    }
}
