/*
 * Web API authorization filter that lets a request through in three cases: the action or
 * controller allows anonymous access, a value of an Authorization or X-API-KEY header matches a
 * configured API key, or the Authorization header carries a valid Bearer JWT. A key match sets
 * Thread.CurrentPrincipal to the fixed identity admin, and a valid token sets jwt-user. Every
 * other outcome sets a 401 response, which stops the action from running.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Microsoft.IdentityModel.Tokens;
using VelvaTo.XD.Security;

namespace VelvaTo.XD.Filters
{
    /// <summary>
    /// MVC 5 allows to use Filters to implement authentication. 
    /// In Filters, you can avoid httpcontext because it’s already contained in the request. 
    /// Filters are also available in Web API.
    /// https://stackoverflow.com/questions/37283366/swagger-asynchronous-authentication/51076124#51076124
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthenticationAttribute : AuthorizationFilterAttribute
    {
        /// <summary>
        /// Keys are supplied by whoever constructs the attribute. When the list is null, no header
        /// value can match.
        /// </summary>
        private readonly List<string> ApiKeys;

        public AuthenticationAttribute(List<string> apiKeys)
        {
            ApiKeys = apiKeys;
        }

        public override void OnAuthorization(HttpActionContext actionContext)
        {

            if (actionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any() ||
                actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any())
            {
                return;
            }

            var headerNames = new List<string> { "Authorization", "X-API-KEY" };

            // Header names match ignoring case, and every value of each matching header is tried.
            // A whole Authorization value, such as a Bearer header, is also compared as a key.
            foreach (var apiKey in actionContext.Request.Headers.Where(x => headerNames.Any(h => x.Key.Equals(h, StringComparison.InvariantCultureIgnoreCase))).SelectMany(x => x.Value).ToList())
            {
                try
                {
                    // The comparison ignores case, so a key configured in lower case still
                    // matches.
                    var key = ApiKeys?.FirstOrDefault(x => x.Equals(apiKey.ToString().ToUpper(), StringComparison.InvariantCultureIgnoreCase));
                    // An empty configured key never grants access, because Any on an empty string
                    // is false.
                    if (key != null && key.Any())
                    {
                        Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("admin"), null);
                        return;
                    }
                } catch (Exception)
                {
                    // Any exception while checking keys ends the request with 401 instead of
                    // falling through to the JWT check.
                    HandleUnathorized(actionContext);
                    return;
                }
            }

            AuthenticationHeaderValue authHeader = actionContext.Request.Headers.Authorization;
            if (authHeader != null && authHeader.Scheme.Equals("Bearer", StringComparison.InvariantCultureIgnoreCase))
            {
                var token = authHeader.Parameter;

                if (!string.IsNullOrEmpty(token) && ValidateJwtToken(token))
                {
                    Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("jwt-user"), null);
                    return;
                }
            }

            HandleUnathorized(actionContext);

        }

        private static void HandleUnathorized(HttpActionContext actionContext)
        {
            actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
        }

        private bool ValidateJwtToken(string token)
        {
            try
            {
                var handler = new JwtSecurityTokenHandler();
                // The token must match the issuer and audience from JwtConfig, be within its
                // lifetime, and be signed with its key. Any validation failure throws and is
                // reported as false.
                var parameters = new TokenValidationParameters
                {
                    ValidateIssuer = true,
                    ValidateAudience = true,
                    ValidateLifetime = true,
                    ValidateIssuerSigningKey = true,
                    ValidIssuer = JwtConfig.Issuer,
                    ValidAudience = JwtConfig.Audience,
                    IssuerSigningKey = JwtConfig.GetSecurityKey()
                };
                var principal = handler.ValidateToken(token, parameters, out _);
                return principal.Identity.IsAuthenticated;
            }
            catch
            {
                return false;
            }
        }
    }
}
