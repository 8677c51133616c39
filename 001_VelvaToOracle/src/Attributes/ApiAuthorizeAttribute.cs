/*
 * Restricts Web API controllers or actions to request paths covered by an active Web API license.
 * A request that no license setting admits gets a 403 Forbidden response with a fixed message.
 */
using VelvaTo.Oracle.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using LicenseUtility = VelvaTo.SQLServer.Utilities.LicenseUtility;


namespace VelvaTo.Oracle.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    internal class ApiAuthorizeAttribute : AuthorizeAttribute
    {
        public ApiAuthorizeAttribute(List<string> moduleNames)
        {
            ModuleNames = moduleNames;
        }

        public List<string> ModuleNames { get; }

        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            string currentLicenseName = actionContext.Request.RequestUri.AbsolutePath;
            // A setting with no ApiEndpointPrefix matches every path. Otherwise the path must
            // start with the prefix, ignoring case: prefix "/api/orders" admits "/API/Orders/5".
            // With no active settings, Any returns false and the request is refused.
            return LicenseUtility.GetActiveWebApiLicenseSettings().Any(x => x.ApiEndpointPrefix != null ? currentLicenseName.StartsWith(x.ApiEndpointPrefix, StringComparison.OrdinalIgnoreCase) : true);
        }

        /// <summary>
        /// Replaces the base 401 Unauthorized response with a 403 Forbidden response.
        /// </summary>
        protected override void HandleUnauthorizedRequest(HttpActionContext actionContext)
        {
            actionContext.Response = actionContext.ControllerContext.Request.CreateResponse(HttpStatusCode.Forbidden, "Sorry, you are not allowed to access that Endpoint or you don't have a permission.");
        }
    }
}
