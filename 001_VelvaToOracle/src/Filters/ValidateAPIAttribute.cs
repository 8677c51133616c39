using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace VelvaTo.Oracle.Filters
{
    /// <summary>
    /// Limits the Web API to the listed route prefixes: a request whose path starts with none of
    /// them is refused with 403. An empty list leaves every route open.
    /// </summary>
    public class ValidateAPIAttribute : ActionFilterAttribute
    {
        private readonly List<string> _apis;

        public ValidateAPIAttribute(List<string> apis)
        {
            _apis = apis ?? new List<string>();
        }

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var path = actionContext.Request.RequestUri.AbsolutePath.TrimStart('/');
            if (_apis.Count > 0 && !_apis.Any(api => path.StartsWith(api.TrimStart('/'), StringComparison.OrdinalIgnoreCase)))
            {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Forbidden, "This API is not available.");
                return;
            }

            base.OnActionExecuting(actionContext);
        }
    }
}
