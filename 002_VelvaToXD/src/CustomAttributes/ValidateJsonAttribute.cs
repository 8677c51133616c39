/*
 * Rejects a Web API request with 400 Bad Request before the action runs when its body is declared
 * as application/json but does not parse as JSON. Requests with no body or another media type pass
 * straight to the base filter.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http.Filters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Localization;
using VelvaTo.Core.Utilities;

namespace VelvaTo.XD.CustomAttributes
{
    using Global = VelvaTo.Core.Localization.Global;
    public class ValidateJsonAttribute : ActionFilterAttribute
    {
        private const string _mediaType = "application/json";

        public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext actionContext)
        {
            var request = actionContext.Request;

            if(request.Content != null)
            {
                if(request.Content.Headers.ContentType?.MediaType == _mediaType)
                {
                    // The body is read synchronously. JsonReaderException derives from
                    // JsonException, so it has to be caught first. Its response is built from
                    // ApiErrors.InvalidJson with the exception, while other JSON errors get the
                    // localized format message.
                    var body = request.Content.ReadAsStringAsync().Result;

                    try
                    {
                        JToken.Parse(body);
                    }
                    catch(JsonReaderException formatEx)
                    {
                        actionContext.Response = request.CreateResponse(HttpStatusCode.BadRequest, ApiErrors.InvalidJson(formatEx));

                        return;
                    }
                    catch(JsonException)
                    {
                        actionContext.Response = request.CreateErrorResponse(HttpStatusCode.BadRequest, Global.ErrorInvalidJSONFormat);

                        return;
                    }
                }
            }

            base.OnActionExecuting(actionContext);
        }
    }
}
