/*
 * Web API authorization filter that lets a request through when an active Web API license setting
 * matches the request path, and otherwise answers 403 with a short message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using VelvaTo.Core.Models;
using VelvaTo.SQLServer.Utilities;

namespace Api.Swagger
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    internal class ModuleAuthorizeAttribute : AuthorizeAttribute
    {
        public ModuleAuthorizeAttribute(List<string> moduleNames) {
            ModuleNames = moduleNames;
        }

        public List<string> ModuleNames { get; }

        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            var context = actionContext.Request.RequestUri.AbsolutePath;
            // Only the URI path is compared. A setting with no prefix matches every path;
            // otherwise a prefix "/api/orders" admits "/API/Orders/5", since case is ignored.
            return LicenseUtility.GetActiveWebApiLicenseSettings().Any(m => m.ApiEndpointPrefix is null || context.StartsWith(m.ApiEndpointPrefix, StringComparison.OrdinalIgnoreCase));
        }

        protected override void HandleUnauthorizedRequest(HttpActionContext actionContext)
        {
            actionContext.Response = actionContext.ControllerContext.Request.CreateResponse(HttpStatusCode.Forbidden, "Module not unlocked");
        }
    }
}
