/*
 * Self-hosts the OWIN web server that serves the Web API, the static client files and a proxied
 * client page. The constructor calls Start at once, so the server is listening as soon as the
 * object exists. Stop disposes the handle held in WebServer, and Restart runs Stop and then Start.
 * Start catches exceptions from hosting setup and reports them in the returned SmartResponse
 * instead of throwing. Inside the startup lambda, middleware runs in registration order: optional
 * JWT bearer authentication, the /client redirect check, static files, the /client proxy branch,
 * and finally Web API.
 */
using Api.Swagger;
using Microsoft.Owin;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.Hosting;
using Microsoft.Owin.Security.Jwt;
using Microsoft.Owin.StaticFiles;
using Newtonsoft.Json;
using Owin;
using VelvaTo.Core.Utilities;
using VelvaTo.SQLServer.Filters;
using VelvaTo.SQLServer.Interfaces;
using VelvaTo.SQLServer.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Unity;

namespace VelvaTo.SQLServer.Controllers
{
    public class WebAPIController
    {
        public const string _SMART_JWT_ISSUER = "SMART_JWT_ISSUER";
        public const string _SMART_JWT_AUDIENCE = "SMART_JWT_AUDIENCE";
        public const string _SMART_JWT_SECRET = "SMART_JWT_SECRET";
        public ISmartApp SmartApp { get; set; }

        public IDisposable WebServer { get; set; }

        public WebAPIController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
            Start();
        }

        public SmartResponse Start()
        {
            SmartResponse response = new SmartResponse { Status = HttpStatusCode.OK };

            try
            {
                string baseAddress = string.Format("{0}://+:{1}/", SmartApp._apiProtocol, SmartApp._apiPort);
                // The lambda runs during WebApp.Start, so exceptions thrown while configuring also
                // reach the catch below and leave WebServer unchanged.
                WebServer = WebApp.Start(baseAddress, appBuilder =>
                {
                    HttpConfiguration config = new HttpConfiguration();
                    SwaggerConfig.Register(config, SmartApp);
                    
                    // Remover XML e usar apenas JSON
                    config.Formatters.Clear();
                    config.Formatters.Add(new System.Net.Http.Formatting.JsonMediaTypeFormatter());

                    // Substituir o resolver de assemblies
                    config.Services.Replace(
                        typeof(System.Web.Http.Dispatcher.IAssembliesResolver),
                        new Utilities.SiblingAssemblyExclusionResolver(SmartApp.GetType().Assembly));

                    // Attribute routes are mapped first. The convention route then matches paths
                    // like api/Orders/List/x, where the last segment is optional.
                    config.MapHttpAttributeRoutes();
                    config.Routes.MapHttpRoute(
                             name: "DefaultApi",
                             routeTemplate: "api/{controller}/{action}/{tableOptions}",
                             defaults: new { tableOptions = RouteParameter.Optional }
                       );

                    // Web API runs these handlers in the order added for requests and in reverse
                    // order for responses.
                    config.MessageHandlers.Add(new VelvaTo.Core.Utilities.SecretRedactionHandler());
                    config.MessageHandlers.Add(new SecurityHeadersHandler());
                    config.MessageHandlers.Add(new CustomLogHandler(SmartApp));
                    // Global filters apply to every Web API action reached through this
                    // configuration.
                    config.Filters.Add(new AuthenticationAttribute(SmartApp.xAPIKeys));
                    config.Filters.Add(new ModuleAuthorizeAttribute(new List<string>()));
                    config.Filters.Add(new SentryExceptionFilter());

                    // JWT validation is enabled only when issuer, audience and secret are all
                    // non-blank; otherwise requests continue without bearer authentication.
                    if (string.IsNullOrWhiteSpace(JwtConfig.Issuer) || string.IsNullOrWhiteSpace(JwtConfig.Audience) || string.IsNullOrWhiteSpace(JwtConfig.Base64Secret))
                    {
                        SmartApp.Logger.Info("Configurações JWT não fornecidas. O servidor funcionará sem a autenticação JWT.");
                    }
                    else
                    {
                        appBuilder.UseJwtBearerAuthentication(new JwtBearerAuthenticationOptions
                        {
                            AuthenticationMode = Microsoft.Owin.Security.AuthenticationMode.Active,
                            TokenValidationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters()
                            {
                                ValidIssuer = JwtConfig.Issuer,
                                ValidAudience = JwtConfig.Audience,
                                IssuerSigningKey = JwtConfig.GetSecurityKey()
                            }
                        });
                    }

                    // A /client request that carries an Authorization header is redirected to
                    // /#login and never reaches the file server or the proxy. Other requests pass
                    // on.
                    appBuilder.Use(async (context, next) =>
                    {
                        if (context.Request.Path.StartsWithSegments(new PathString("/client")) &&
                            !string.IsNullOrEmpty(context.Request.Headers["Authorization"]))
                        {
                            context.Response.Redirect("/#login");
                            return;
                        }
                        await next();
                    });

                    var physicalFileSystem = new PhysicalFileSystem(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Client"));

                    // Existing files under the Client folder are served directly, and default
                    // files are served for folder paths. Unmatched /client requests fall through
                    // to the branch below.
                    appBuilder.UseFileServer(new FileServerOptions
                    {
                        FileSystem = physicalFileSystem,
                        RequestPath = new PathString("/client"),
                        EnableDefaultFiles = true,
                        EnableDirectoryBrowsing = false
                    });

                    // This branch handles the remaining /client requests and ends the pipeline
                    // there, so Web API never sees them.
                    appBuilder.Map("/client", clientApp =>
                    {
                        clientApp.Run(async context =>
                        {
                            string appVersion = SmartApp._appVersion;
                            HttpClient client = new HttpClient();
                            // The page is fetched from this same server over loopback, passing the
                            // app version as the Id query value.
                            HttpRequestMessage requestNewClient = new HttpRequestMessage(HttpMethod.Get, string.Format("{0}://127.0.0.1:{1}/Home/Client?Id={2}", SmartApp._apiProtocol, SmartApp._apiPort, appVersion));
                            // Forwarded headers from a proxy take precedence, so the generated
                            // page sees the scheme and host the browser used.
                            string originalScheme = context.Request.Headers["X-Forwarded-Proto"] ?? context.Request.Scheme;
                            string originalHost = context.Request.Headers["X-Forwarded-Host"] ?? context.Request.Host.Value;
                            string originalPrefixPath = context.Request.Headers["X-Original-Prefix-Path"];
                            requestNewClient.Headers.TryAddWithoutValidation("X-Forwarded-Proto", originalScheme);
                            requestNewClient.Headers.TryAddWithoutValidation("X-Forwarded-Host", originalHost);
                            if (!string.IsNullOrEmpty(originalPrefixPath))
                                requestNewClient.Headers.TryAddWithoutValidation("X-Original-Prefix-Path", originalPrefixPath);
                            var responseNewClient = await client.SendAsync(requestNewClient);
                            // A non-success status throws here, inside the request pipeline rather
                            // than Start's try, so the error is not reported in a SmartResponse.
                            responseNewClient.EnsureSuccessStatusCode();
                            var responseString = await responseNewClient.Content.ReadAsStringAsync();
                            context.Response.ContentType = "text/html; charset=UTF-8";
                            await context.Response.WriteAsync(responseString);
                        });
                    });

                    // Registered last so it receives only the requests the earlier middleware
                    // passed on.
                    appBuilder.UseWebApi(config);
                });
                response.Data = "Server rodando em: " + baseAddress;
            }
            catch (Exception exc)
            {
                // The exception object itself is returned as Data, and its message, inner message
                // and stack trace are logged.
                response.Status = HttpStatusCode.InternalServerError;
                response.Data = exc;
                SmartApp.Logger.Error("Erro ao chamar o servidor: " + exc.Message + " Inner: " + ((exc.InnerException == null) ? string.Empty : exc.InnerException.Message) + " STACK: " + exc.StackTrace);
            }
            return response;
        }

        public SmartResponse Stop()
        {
            // WebServer is null if no Start has created a server yet.
            if (WebServer != null)
            {
                WebServer.Dispose();
            }
            return new SmartResponse { Status = HttpStatusCode.OK };
        }

        public SmartResponse Restart()
        {
            // The old listener is disposed first so the new one can bind the same address. The
            // result of Start is returned.
            Stop();
            return Start();
        }
    }
}
