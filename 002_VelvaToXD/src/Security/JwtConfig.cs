/*
 * Supplies the JWT issuer, audience and signing key from machine-level environment variables, read
 * again on each property access. GetSecurityKey base64-decodes the secret, so that variable must
 * hold valid base64.
 */
using System;
using Microsoft.IdentityModel.Tokens;

namespace VelvaTo.XD.Security;

public static class JwtConfig
{
    public static string Issuer => Environment.GetEnvironmentVariable("SMART_JWT_ISSUER", EnvironmentVariableTarget.Machine);
    public static string Audience => Environment.GetEnvironmentVariable("SMART_JWT_AUDIENCE", EnvironmentVariableTarget.Machine);
    public static string Base64Secret => Environment.GetEnvironmentVariable("SMART_JWT_SECRET", EnvironmentVariableTarget.Machine);

    public static SymmetricSecurityKey GetSecurityKey()
    {
        return new SymmetricSecurityKey(Convert.FromBase64String(Base64Secret));
    }
}
