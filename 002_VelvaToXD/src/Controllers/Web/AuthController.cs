/*
 * Issues a signed JWT to callers who send a valid username and password, with failed attempts
 * throttled by client IP and username.
 */
using Microsoft.IdentityModel.Logging;
using Microsoft.IdentityModel.Tokens;
using VelvaTo.XD.Security;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http;

namespace VelvaTo.XD.Controllers.Web
{
    [RoutePrefix("auth")]
    public class AuthController : ApiController
    {
        /// <summary>
        /// Resolved from UnityController on every access, not stored, so the controller uses
        /// whatever instance is current at the time.
        /// </summary>
        private static Interfaces.ISmartApp SmartApp => UnityController.SmartApp;

        [AllowAnonymous]
        [HttpPost]
        [Route("login")]
        public IHttpActionResult Login([FromBody] LoginModel model)
        {
            // Checked before the body is validated, so an unconfigured server answers 503 to every
            // login.
            if (string.IsNullOrWhiteSpace(JwtConfig.Issuer) || string.IsNullOrWhiteSpace(JwtConfig.Audience) || string.IsNullOrWhiteSpace(JwtConfig.Base64Secret))
            {
                return Content(HttpStatusCode.ServiceUnavailable, "JWT authentication is not configured on this server.");
            }

            // The null-conditional handles a missing body. The username must contain a
            // non-whitespace character, but a whitespace-only password passes this check.
            if (string.IsNullOrWhiteSpace(model?.Username) || string.IsNullOrEmpty(model.Password))
            {
                return BadRequest("Username and Password are required.");
            }

            string clientIp = LoginThrottle.GetClientIp(Request);
            // The lockout is checked before the password, so a locked-out client cannot test
            // credentials until retryAfter has passed.
            if (LoginThrottle.IsLockedOut(clientIp, model.Username, out var retryAfter))
            {
                return TooManyAttempts(retryAfter);
            }

            bool ok = SmartApp.SageControllers.User.VerifyUserPassword(model.Username, model.Password);

            if (ok)
            {
                LoginThrottle.RegisterSuccess(model.Username);
                // Tokens expire 24 hours after issue, in UTC. The expiry is also returned so
                // clients need not decode the token.
                DateTime expirationDate = DateTime.UtcNow.AddDays(1);
                var token = GenerateJwtToken(model.Username, expirationDate);
                return Ok(new { token, expirationDate });
            }

            // Only failures record the IP. A success clears state by username alone.
            LoginThrottle.RegisterFailure(clientIp, model.Username);
            SmartApp.Logger.Warn($"AuthController->Login: failed login for user '{model.Username}' from {clientIp}.");

            // Return 401
            return Unauthorized();
        }

        private IHttpActionResult TooManyAttempts(TimeSpan retryAfter)
        {
            var response = Request.CreateResponse((HttpStatusCode)429, "Too many failed login attempts. Try again later.");
            // Retry-After is rounded up to whole seconds, so a wait of 12.3 s is sent as 13.
            response.Headers.RetryAfter = new System.Net.Http.Headers.RetryConditionHeaderValue(TimeSpan.FromSeconds(Math.Ceiling(retryAfter.TotalSeconds)));
            return ResponseMessage(response);
        }

        /// <summary>
        /// Signs with HMAC-SHA256 using the same issuer, audience and key from JwtConfig that
        /// WebAPIController checks incoming bearer tokens against. The only claim is the user name.
        /// </summary>
        private static string GenerateJwtToken(string username, DateTime expires)
        {
            var signingCredentials = new SigningCredentials(JwtConfig.GetSecurityKey(), SecurityAlgorithms.HmacSha256);
            var claims = new[] { new Claim(ClaimTypes.Name, username) };

            var token = new JwtSecurityToken(
                issuer: JwtConfig.Issuer,
                audience: JwtConfig.Audience,
                claims: claims,
                expires: expires,
                signingCredentials: signingCredentials);

            var tokenHandler = new JwtSecurityTokenHandler();
            return tokenHandler.WriteToken(token);
        }
    }

    public class LoginModel
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
