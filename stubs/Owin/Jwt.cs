// Stands in for Microsoft.Owin.Security and Microsoft.Owin.Security.Jwt: bearer tokens checked with System.IdentityModel.Tokens.Jwt.
using System;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Jwt;

namespace Microsoft.Owin.Security
{
    public enum AuthenticationMode
    {
        Active,
        Passive
    }
}

namespace Microsoft.Owin.Security.Jwt
{
    public class JwtBearerAuthenticationOptions
    {
        public AuthenticationMode AuthenticationMode { get; set; } = AuthenticationMode.Active;
        public TokenValidationParameters TokenValidationParameters { get; set; }
    }
}

namespace Owin
{
    public static class JwtBearerAuthenticationExtensions
    {
        /// <summary>
        /// In Active mode, a request whose "Authorization: Bearer" token passes validation gets the token's
        /// principal as its user; other requests pass on unchanged, without a user.
        /// </summary>
        public static IAppBuilder UseJwtBearerAuthentication(this IAppBuilder app, JwtBearerAuthenticationOptions options)
        {
            var handler = new JwtSecurityTokenHandler();
            return app.Use(async (context, next) =>
            {
                string authorization = context.Request.Headers["Authorization"];
                if (options.AuthenticationMode == AuthenticationMode.Active && authorization != null &&
                    authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        context.Request.User = handler.ValidateToken(authorization.Substring(7).Trim(), options.TokenValidationParameters, out _);
                    }
                    catch (Exception e) when (e is SecurityTokenException || e is ArgumentException)
                    {
                        // An invalid token leaves the request without a user.
                    }
                }
                await next();
            });
        }
    }
}
