/*
 * Web API authorization filter that admits a request only when its URL path falls under an active
 * Web API license, and otherwise answers 403 Forbidden with a fixed message. The license list is
 * fetched again on every authorization check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;

using Microsoft.IdentityModel.Tokens;

using Newtonsoft.Json;

using VelvaTo.Core.Models;
using VelvaTo.Core.Models.Security.JWT;
using VelvaTo.SQLite.Utilities;
using LicenseUtility = VelvaTo.SQLServer.Utilities.LicenseUtility;

namespace VelvaTo.SQLite.CustomAttributes
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
	class AuthorizeModuleAttribute : AuthorizeAttribute
	{
		public AuthorizeModuleAttribute(List<string> moduleNames)
		{
			ModuleNames = moduleNames;
		}

		public List<string> ModuleNames { get; }

		protected override bool IsAuthorized(HttpActionContext actionContext)
		{
			var licenseSettings = LicenseUtility.GetActiveWebApiLicenseSettings();
			var path = actionContext.Request.RequestUri.AbsolutePath;
			// A setting with no ApiEndpointPrefix admits any path; otherwise the path needs a
			// case-insensitive prefix match, so "/api/orders" admits "/API/Orders/5". With no
			// active settings, Any returns false and the request is refused.
			return licenseSettings.Any(settings => settings.ApiEndpointPrefix != null ? path.StartsWith(settings.ApiEndpointPrefix, StringComparison.OrdinalIgnoreCase) : true);
		}

		protected override void HandleUnauthorizedRequest(HttpActionContext actionContext)
		{
			actionContext.Response = actionContext.ControllerContext.Request.CreateResponse(HttpStatusCode.Forbidden, "This module is not licensed for API access.");
		}
	};
}
