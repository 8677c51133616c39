/*
 * Web API action filter that rejects a request whose JSON body does not parse, answering 400 with
 * a localized message before the action runs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Localization;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace VelvaTo.SQLServer.CustomAttributes {
    public class ValidateJsonAttribute : ActionFilterAttribute {
        private const string _mediaType = "application/json";
        public ValidateJsonAttribute() { }

        public override void OnActionExecuting(HttpActionContext actionContext) {
            var request = actionContext.Request;
            // Only an exact application/json media type is checked; other or missing content types
            // pass untouched.
            if (request.Content != null && request.Content.Headers.ContentType?.MediaType == _mediaType) {
                string jsonString = request.Content.ReadAsStringAsync().Result;
                try {
                    JToken.Parse(jsonString);
                }
                catch (JsonException) {
                    // Setting Response and returning skips the base call, so the action never
                    // executes.
                    actionContext.Response = request.CreateErrorResponse(HttpStatusCode.BadRequest, Global.ErrorInvalidJSONFormat);
                    return;
                }
            }
            base.OnActionExecuting(actionContext);
        }
    }
}
