/*
 * These are two Web API authorization filters. On success they set Thread.CurrentPrincipal and
 * leave Response unset so the action runs; otherwise they assign a 401 response, which stops it.
 * AuthenticationAttribute skips actions or controllers marked AllowAnonymous, then tries API keys
 * from a fixed set of headers, then a Bearer JWT checked against JwtConfig.
 * XAPIKeyAuthenticationAttribute reads only the ApiKeyHeader header and matches it against
 * ISmartApp.xAPIKeys.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Microsoft.IdentityModel.Tokens;
using VelvaTo.SQLServer.Interfaces;
using VelvaTo.SQLServer.Security;

namespace VelvaTo.SQLServer.Filters
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthenticationAttribute : AuthorizationFilterAttribute
	{
		/// <summary>
		/// These are keys accepted in place of a token. If the list is null, the key check matches
		/// nothing and only a Bearer token can succeed.
		/// </summary>
		private readonly List<string> ApiKeys;

		public AuthenticationAttribute(List<string> apiKeys)
		{
			this.ApiKeys = apiKeys;
		}

		public override void OnAuthorization(HttpActionContext actionContext)
		{
			if (actionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any() || actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any()) return;

            // Header names are compared ignoring case, and every value of every matching header is
            // tried in turn.
            var freeAccesses = new List<string>()
            {
                "ApiKeyHeader", "ApiKeyQuery", SwaggerConfig._XApiKey
            };

            var headerValues = actionContext.Request.Headers.Where(x => freeAccesses.Any(y => y.Equals(x.Key, StringComparison.InvariantCultureIgnoreCase))).SelectMany(x => x.Value).ToList();
			foreach (var headerValue in headerValues)
			{
                try
                {
                    // The value is upper-cased, but the comparison ignores case, so casing never
                    // matters. The result is the matched key string, and Any() on it is false for
                    // an empty key, so an empty key never authenticates.
                    var apiKeys = this.ApiKeys?.FirstOrDefault(x => x.Equals(headerValue.ToString().ToUpper(), StringComparison.InvariantCultureIgnoreCase));

                    if (apiKeys != null && apiKeys.Any())
                    {
                        Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("ApiKeyAuthentication"), null);
                        return;
                    }
                }
                catch (Exception e)
                {
                    // Any exception while matching rejects the request at once, without trying
                    // later headers or the Bearer token.
                    ManageUnauthorizedRequest(actionContext);
                    return;
                }
			}

			var authorization = actionContext.Request.Headers.Authorization;
			if (authorization != null)
			{
				if (authorization.Scheme.Equals("Bearer", StringComparison.InvariantCultureIgnoreCase))
				{
					var param = authorization.Parameter;
					if (!string.IsNullOrEmpty(param))
					{
						// Is valid?
						if (ValidateToken(param))
						{
							Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("BearerAuth"), null);
							return;
						}
					}
				}
			}

			ManageUnauthorizedRequest(actionContext);
		}

		private static void ManageUnauthorizedRequest(HttpActionContext controllerContext)
		{
			controllerContext.Response = controllerContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
		}

		private bool ValidateToken(string token)
		{
			try
			{
				var tokenHandler = new JwtSecurityTokenHandler();
				// With all four checks on, a token passes only if it carries JwtConfig's issuer
				// and audience, is within its lifetime and is signed with the key from
				// GetSecurityKey.
				var validationParameters = new TokenValidationParameters
				{
					ValidateIssuer = true,
					ValidateAudience = true,
					ValidateLifetime = true,
					ValidateIssuerSigningKey = true,
					ValidIssuer = JwtConfig.Issuer,
					ValidAudience = JwtConfig.Audience,
					IssuerSigningKey = JwtConfig.GetSecurityKey()
				};

				var principal = tokenHandler.ValidateToken(token, validationParameters, out var securityToken);
				return principal.Identity.IsAuthenticated;
			}
			catch
			{
				// ValidateToken reports failures by throwing, so any exception means the token is
				// invalid.
				return false;
			}
		}
	}

    public class XAPIKeyAuthenticationAttribute : AuthorizationFilterAttribute
    {
        /// <summary>
        /// This is set only by the constructor that takes an ISmartApp.
        /// </summary>
        private ISmartApp SmartApp;

        public XAPIKeyAuthenticationAttribute() : base()
        {
        }

        public XAPIKeyAuthenticationAttribute(ISmartApp smartApp) : this()
        {
            SmartApp = smartApp;
        }

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            // When the header is missing, FirstOrDefault returns a default pair whose Value is
            // null, which is what the check below tests.
            var headerValue = actionContext.Request.Headers.FirstOrDefault(x => x.Key.Equals("ApiKeyHeader", StringComparison.InvariantCultureIgnoreCase));

            if (headerValue.Value == null)
            {
                ManageUnauthorizedRequest(actionContext);
                return;
            }

            try
            {
                // Only the first value of the header is checked, using the same upper-case,
                // ignore-case matching as AuthenticationAttribute.
                var apiKeys = this.SmartApp.xAPIKeys?.FirstOrDefault(x => x.Equals(headerValue.Value.FirstOrDefault().ToString().ToUpper(), StringComparison.InvariantCultureIgnoreCase));

                if (apiKeys != null && apiKeys.Count() > 0)
                {
                    Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("ApiKeyAuthentication"), null);
                    return;
                }
            }
            catch (Exception e)
            {
                ManageUnauthorizedRequest(actionContext);
                return;
            }

            ManageUnauthorizedRequest(actionContext);
        }

        private static void ManageUnauthorizedRequest(HttpActionContext controllerContext)
        {
            controllerContext.Response = controllerContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
        }
    }
}
