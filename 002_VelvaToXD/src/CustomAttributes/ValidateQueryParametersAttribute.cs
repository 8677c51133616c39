/*
 * Rejects a request with 400 when its query string holds any key that does not match, ignoring
 * case, a parameter name of the action method. The response lists the unmatched keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace VelvaTo.XD.CustomAttributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ValidateQueryParametersAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var actionDescriptor = actionContext.ActionDescriptor as ReflectedHttpActionDescriptor;

            // If the descriptor is not a reflected one, the allowed list is empty, so every query
            // key is rejected.
            var allowedParams = actionDescriptor?.MethodInfo.GetParameters().Select(p => p.Name).ToList() ?? new List<string>();

            // Example: with parameter id, "?ID=1&x=2" reports only "x". A repeated bad key is
            // listed once per occurrence.
            var queryParams = actionContext.Request.GetQueryNameValuePairs().Select(kv => kv.Key).Where(k => !allowedParams.Contains(k, StringComparer.OrdinalIgnoreCase)).ToList();

            if(queryParams.Any())
            {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.BadRequest, $"Invalid query parameter(s): {string.Join(", ", queryParams)}");
            }
        }
    }
}
