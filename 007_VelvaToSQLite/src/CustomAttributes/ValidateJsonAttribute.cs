/*
 * Web API action filter that rejects a request with 400 Bad Request when its declared content type
 * is application/json but its body does not parse as JSON. Requests without a body, or with
 * another content type, reach the action unchecked.
 */
using System.Web.Http.Controllers;
using System.Net.Http;
using System.Net;
using VelvaTo.Core.Localization;
using System.Web.Http.Filters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelvaTo.SQLite.CustomAttributes
{
    public class ValidateJsonAttribute : ActionFilterAttribute
    {
        private const string _mediaType = "application/json";

        public ValidateJsonAttribute() : base()
        {
        }

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            HttpRequestMessage request = actionContext.Request;

            if (request.Content != null)
            {
                // The media type comparison is exact and case-sensitive; a missing Content-Type
                // header yields null and skips the check.
                if (request.Content.Headers.ContentType?.MediaType == _mediaType)
                {
                    // This blocks until the body is read. An empty body also fails JToken.Parse
                    // and gets the 400 response.
                    string json = request.Content.ReadAsStringAsync().Result;

                    //Check if JSON is valid or not.
                    try
                    {
                        JToken parsedJson = JToken.Parse(json);
                    }
                    //If it's not valid, return BadRequest
                    catch (JsonException)
                    {
                        actionContext.Response = request.CreateErrorResponse(HttpStatusCode.BadRequest, Global.ErrorInvalidJSONFormat);
                        // Returning after setting Response short-circuits the action, so the base
                        // filter is not called.
                        return;
                    }
                }
            }

            base.OnActionExecuting(actionContext);
        }
    }
}
