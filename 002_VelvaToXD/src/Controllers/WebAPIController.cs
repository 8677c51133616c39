/*
 * Self-hosts the OWIN Web API on every host name at the configured protocol and port, and starts
 * it as soon as the object is created. Start builds the pipeline in this order: JWT bearer
 * validation (only when configured), a redirect for proxied Swagger UI requests, static Swagger
 * files, a /swagger/docs/latest proxy, then Web API itself. Start reports failure in the returned
 * SmartResponse instead of throwing. Stop disposes the host, and Restart runs Stop and then Start.
 */
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.Hosting;
using Microsoft.Owin.Security.Jwt;
using Microsoft.Owin.StaticFiles;
using Newtonsoft.Json;
using Owin;
using VelvaTo.XD.Filters;
using VelvaTo.XD.Interfaces;
using VelvaTo.XD.Security;
using System;
using System.IdentityModel.Tokens;
using System.IO;
using System.Web.Http;
using VelvaTo.Core.Utilities;
using System.Diagnostics;
using System.Net;

namespace VelvaTo.XD.Controllers
{
	public class WebAPIController
	{
        public const string _SMART_JWT_ISSUER = "SMART_JWT_ISSUER";
        public const string _SMART_JWT_AUDIENCE = "SMART_JWT_AUDIENCE";
        public const string _SMART_JWT_SECRET = "SMART_JWT_SECRET";
        /// <summary>
        /// Points the Swagger UI at /swagger/docs/latest rather than a versioned URL. Start writes
        /// it over swagger-initializer.js.
        /// </summary>
        private const string _SwaggerInitializerJs = "window.onload=function(){window.ui=SwaggerUIBundle({url:\"/swagger/docs/latest\",dom_id:\"#swagger-ui\",docExpansion:\"none\",deepLinking:!0,persistAuthorization:!0,presets:[SwaggerUIBundle.presets.apis,SwaggerUIStandalonePreset],plugins:[SwaggerUIBundle.plugins.DownloadUrl],layout:\"StandaloneLayout\"})};";

        public ISmartApp SmartApp { get; set; }
        /// <summary>
        /// The handle returned by WebApp.Start. Disposing it stops the listener.
        /// </summary>
        public IDisposable WebServer { get; set; }
        public WebAPIController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
            Start();
        }

		public SmartResponse Start()
		{
            SmartResponse response = new() { Status = HttpStatusCode.OK };
            try
			{
				string url = string.Format("{0}://*:{1}/", SmartApp._apiProtocol, SmartApp._apiPort);
				// The configuration lambda runs inside WebApp.Start, so errors from it also reach
				// the catch below.
				WebServer = WebApp.Start(url, (appBuilder) =>
				{
					HttpConfiguration config = new HttpConfiguration();
					SwaggerConfig.Register(config, SmartApp);

                    // Clear existing formatters
                    config.Formatters.Clear();

                    // Add a new JSON formatter
                    config.Formatters.Add(new System.Net.Http.Formatting.JsonMediaTypeFormatter());

                    // Register routes, etc.
                    config.MapHttpAttributeRoutes();
                    config.Routes.MapHttpRoute(
                        "DefaultApi",
                        "{apiVersion}/{controller}/{ID}",
                        new { id = RouteParameter.Optional }
                    );

                    // Add message handlers
                    config.MessageHandlers.Add(new SecretRedactionHandler());
                    config.MessageHandlers.Add(new SecurityHeadersHandler());
                    config.MessageHandlers.Add(new CustomLogHandler(SmartApp));

                    // Add filters
                    config.Filters.Add(new AuthenticationAttribute(SmartApp.xAPIKeys));
                    config.Filters.Add(new ErpNotConnectedExceptionFilter());

                    // Without all three values no bearer middleware is added, and
                    // AuthController.Login answers 503.
                    if (string.IsNullOrWhiteSpace(JwtConfig.Issuer) || string.IsNullOrWhiteSpace(JwtConfig.Audience) || string.IsNullOrWhiteSpace(JwtConfig.Base64Secret))
                    {
                        SmartApp.Logger.Info("WebAPIController Start. JWT Configuration is missing. Please ensure that the environment variables SMART_JWT_ISSUER, SMART_JWT_AUDIENCE, and SMART_JWT_SECRET are set.");
                    }
                    else
                    {
                        // Active mode validates any bearer token on every request and sets the
                        // user before Web API runs.
                        appBuilder.UseJwtBearerAuthentication(new JwtBearerAuthenticationOptions
                        {
                            AuthenticationMode = Microsoft.Owin.Security.AuthenticationMode.Active,
                            TokenValidationParameters = new TokenValidationParameters()
                            {
                                ValidIssuer = JwtConfig.Issuer,
                                ValidAudience = JwtConfig.Audience,
                                IssuerSigningKey = JwtConfig.GetSecurityKey()
                            }
                        });
                    }

                    // Matching requests get a redirect and never reach later middleware. All other
                    // requests continue.
                    appBuilder.Use(async (context, next) =>
                    {
                        if (context.Request.Path.StartsWithSegments(new PathString("/swagger/ui")) &&
                            !string.IsNullOrEmpty(context.Request.Headers["Cf-Ray"])) // Cloudflare detected
                        {
                            context.Response.Redirect("/swagger/");
                        }
                        else
                        {
                            await next();
                        }
                    });

                    string swaggerPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Swagger");
                    PhysicalFileSystem fileSystem = new PhysicalFileSystem(swaggerPath);
                    var initializerPath = Path.Combine(swaggerPath, "swagger-initializer.js");
                    // The script is rewritten on every Start, but only when the file already
                    // exists.
                    if (File.Exists(initializerPath))
                    {
                        File.WriteAllText(initializerPath, _SwaggerInitializerJs);
                    }
                    // Serves the Swagger folder under /Swagger. Default files let a folder URL
                    // return its index page, and directory listings stay off.
                    appBuilder.UseFileServer(new FileServerOptions
                    {
                        FileSystem = fileSystem,
                        RequestPath = new PathString("/Swagger"),
                        EnableDefaultFiles = true,
                        EnableDirectoryBrowsing = false
                    });

                    // Fetches the versioned document for the running app version from this same
                    // server over localhost and returns its body as JSON.
                    appBuilder.Map("/swagger/docs/latest", subApp =>
                    {
                        subApp.Run(async context =>
                        {
                            var currentApiVersion = SmartApp._appVersion;
                            var httpClient = new System.Net.Http.HttpClient();
                            var requestMessage = new System.Net.Http.HttpRequestMessage(
                                System.Net.Http.HttpMethod.Get,
                                $"{SmartApp._apiProtocol}://localhost:{SmartApp._apiPort}/swagger/docs/{currentApiVersion}"
                            );

                            // X-Forwarded values sent by the caller take precedence over the
                            // request's own scheme and host. The port is forwarded only when the
                            // caller sent one.
                            var scheme = context.Request.Headers["X-Forwarded-Proto"] ?? context.Request.Scheme;
                            var host = context.Request.Headers["X-Forwarded-Host"] ?? context.Request.Host.Value;
                            var port = context.Request.Headers["X-Forwarded-Port"];

                            requestMessage.Headers.TryAddWithoutValidation("X-Forwarded-Proto", scheme);
                            requestMessage.Headers.TryAddWithoutValidation("X-Forwarded-Host", host);
                            if (!string.IsNullOrEmpty(port))
                                requestMessage.Headers.TryAddWithoutValidation("X-Forwarded-Port", port);

                            var response = await httpClient.SendAsync(requestMessage);
                            // A non-success answer from the inner request throws here, so the
                            // caller gets no document.
                            response.EnsureSuccessStatusCode();

                            var document = await response.Content.ReadAsStringAsync();
                            context.Response.ContentType = "application/json";
                            await context.Response.WriteAsync(document);
                        });
                    });

                    // Added last, so every middleware above sees a request before Web API handles
                    // it.
                    appBuilder.UseWebApi(config);
		       	});
				// Set only after WebApp.Start returns without error.
				response.Data = "WebAPI running under: " + url;
			}
			catch (Exception ex)
			{
                // The exception is returned as Data and not rethrown, so the constructor completes
                // even when the server did not start.
                response.Status = HttpStatusCode.InternalServerError;
                response.Data = ex;
                SmartApp.Logger.Error(ex, $"WebAPIController Start. Error: {ex.Message}. InnerException: {(ex.InnerException != null ? ex.InnerException.Message : string.Empty)}. StackTrace: {ex.StackTrace}");
			}
            return response;
		}

		public SmartResponse Stop()
		{
			// Before any successful Start, Stop only returns OK.
			if (WebServer != null)
				WebServer.Dispose();
			
			return new SmartResponse() { Status = HttpStatusCode.OK };
		}

		public SmartResponse Restart()
		{
			// Stop runs first to release the port before Start binds it again.
			Stop();
			return Start();
		}
	}
}
