using System;
using Microsoft.IdentityModel.Tokens;
using VelvaTo.SQLServer.Controllers;

namespace VelvaTo.SQLServer.Security
{
    /// <summary>
    /// JWT settings, read on every access from the machine-level environment variables the
    /// WebAPIController names.
    /// </summary>
    public static class JwtConfig
    {
        public static string Issuer => Environment.GetEnvironmentVariable(WebAPIController._SMART_JWT_ISSUER, EnvironmentVariableTarget.Machine);
        public static string Audience => Environment.GetEnvironmentVariable(WebAPIController._SMART_JWT_AUDIENCE, EnvironmentVariableTarget.Machine);
        public static string Base64Secret => Environment.GetEnvironmentVariable(WebAPIController._SMART_JWT_SECRET, EnvironmentVariableTarget.Machine);

        /// <summary>
        /// The secret is Base64; an unset or malformed secret throws.
        /// </summary>
        public static SymmetricSecurityKey GetSecurityKey()
        {
            return new SymmetricSecurityKey(Convert.FromBase64String(Base64Secret));
        }
    }
}
