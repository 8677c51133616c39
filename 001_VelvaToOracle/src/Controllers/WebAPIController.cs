using Microsoft.Owin;
using Microsoft.Owin.Hosting;
using Microsoft.Owin.Security.Jwt;
using Newtonsoft.Json;
using Owin;
using VelvaTo.Core.Utilities;
using VelvaTo.Oracle.Filters;
using VelvaTo.Oracle.Inerfaces;
using VelvaTo.Oracle.Interfaces;
using VelvaTo.SQLServer.Filters;
using VelvaTo.SQLServer.Security;
using SwaggerConfig = VelvaTo.SQLServer.SwaggerConfig;
using VelvaTo.Oracle.Utilities;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.Dispatcher;

namespace VelvaTo.Oracle.Controllers
{
    /// <summary>
    /// Controlador para gerenciar a comunicação Rest.
    /// Para facilitar o consumo dos serviços foi utilizado o OWIN Katana.
    /// Mais informações em http://owin.org/
    /// </summary>
    public class WebAPIController
    {
        #region JWT Const
        public const string _SMART_JWT_ISSUER = "SMART_JWT_ISSUER";
        public const string _SMART_JWT_AUDIENCE = "SMART_JWT_AUDIENCE";
        public const string _SMART_JWT_SECRET = "SMART_JWT_SECRET";
        #endregion
        private ISmartApp _smartApp;
        private IDisposable _webServer;
        public WebAPIController(ISmartApp smartApp)
        {
            SmartApp = smartApp;
            Start();
        }
        /// <summary>
        /// Informações sobre o programa em execução
        /// </summary>
        public ISmartApp SmartApp { get => _smartApp; set => _smartApp = value; }

        public IDisposable WebServer { get => _webServer; set => _webServer = value; }

        /// <summary>
        /// Inicializar a abstração Rest (OWIN)
        /// </summary>
        public SmartResponse Start()
        {
            var SmartResp = new SmartResponse
            {
                Status = HttpStatusCode.OK
            };
            try
            {
                // The "+" host is a strong wildcard, so the listener binds every host name on the
                // port; a bare "localhost" would only answer local requests.
                string baseAddress = $"{SmartApp._apiProtocol}://+:{SmartApp._apiPort}/";
                // Start OWIN host
                _webServer = WebApp.Start(baseAddress,
                app =>
                    {
                        // Web API gets its own configuration inside the OWIN startup; everything
                        // registered on it only takes effect once UseWebApi runs at the end of
                        // this pipeline.
                        var config = new HttpConfiguration();
                        /// Incorpora a biblioteca de documentação e teste Swagger
                        /// <see cref="VelvaTo.Oracle.SwaggerConfig"/>
                        SwaggerConfig.Register(config, SmartApp);
                        /// Aceita o envio de dados no código da requisição.
                        /// Ex: Post
                        config.Formatters.Clear();
                        //JSON
                        config.Formatters.Add(new JsonMediaTypeFormatter());
                        /// Adiciona um resolver com o objetivo de limitar a utilização de recurso (controllers) somente pelo assembly do smart
                        config.Services.Replace(typeof(IAssembliesResolver), new SiblingAssemblyExclusionResolver());
                        // Cria comportamento de rotas
                        config.MapHttpAttributeRoutes();
                        // Attribute routes are mapped first, so an action with its own [Route] is
                        // matched before this convention route.
                        var route = config.Routes.MapHttpRoute(
                            name: "DefaultApi",
                            routeTemplate: "api/{controller}/{id}",
                            defaults: new { id = RouteParameter.Optional }
                        );

                        // Adiciona filtro para mascarar campos sensitivos (senhas, tokens) nos logs Sentry antes do envio.
                        // Adicionado aqui (antes do Sentry middleware do HandlerApp) para que as informações do Headers enviados ao Sentry já sejam mascarados.
                        config.MessageHandlers.Add(new SecretRedactionHandler());

                        // Adiciona HttpResponseHandler global para injetar X-Content-Type-Options: nosniff em todas as respostas da API.
                        config.MessageHandlers.Add(new SecurityHeadersHandler());

                        // Adiciona HttpRequestHandler para realizar log das requests (inclui captura de parâmetros passados na URL/querystring).
                        config.MessageHandlers.Add(new CustomLogHandler(SmartApp));

                        // Adicionar um filtro de autenticação customizada
                        config.Filters.Add(new AuthenticationAttribute(SmartApp.xAPIKeys));
                        // Adicionar filtro de validação de API customizada
                        config.Filters.Add(new ValidateAPIAttribute(new List<string>()));

                        // JWT bearer validation is registered only when issuer, audience and
                        // secret are all set; otherwise requests carry no bearer identity and only
                        // the API key filter applies.
                        if (string.IsNullOrWhiteSpace(JwtConfig.Issuer) ||
                            string.IsNullOrWhiteSpace(JwtConfig.Audience) ||
                            string.IsNullOrWhiteSpace(JwtConfig.Base64Secret))
                        {
                            SmartApp.Logger.Info("JWT configuration missing; skipping JwtBearerAuthentication registration.");
                        }
                        else
                        {
                            // OWIN JWT
                            app.UseJwtBearerAuthentication(new JwtBearerAuthenticationOptions
                            {
                                AuthenticationMode = Microsoft.Owin.Security.AuthenticationMode.Active,
                                TokenValidationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters
                                {
                                    ValidIssuer = JwtConfig.Issuer,
                                    ValidAudience = JwtConfig.Audience,
                                    IssuerSigningKey = JwtConfig.GetSecurityKey()
                                }
                            });
                        }
                        // Middleware order matters here: this runs after JWT validation and before
                        // the static files and Web API, so a proxied swagger request never reaches
                        // the documentation page.
                        app.Use(async (context, next) =>
                        {
                            // Requisições ao swagger vindas por proxy são redirecionadas para a raiz
                            if (context.Request.Path.StartsWithSegments(new PathString("/swagger")) &&
                                !string.IsNullOrEmpty(context.Request.Headers["X-Forwarded-Proto"]))
                            {
                                context.Response.Redirect("/");
                            }
                            else
                            {
                                await next();
                            }
                        });
                        // Add web page content from the Content folder
                        var fileSystem = new Microsoft.Owin.FileSystems.PhysicalFileSystem(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Content"));
                        // Static files are served only under /Content, with directory listing off;
                        // a request for the folder itself returns its default file, if any.
                        app.UseFileServer(new Microsoft.Owin.StaticFiles.FileServerOptions
                        {
                            FileSystem = fileSystem,
                            RequestPath = new PathString("/Content"),
                            EnableDefaultFiles = true,
                            EnableDirectoryBrowsing = false
                        });
                        app.UseWebApi(config);
                        // Mapping the empty path matches every request that reached this point,
                        // and Run ends the pipeline, so it answers every request not handled by
                        // the static file server or the Web API above.
                        app.Map("", map =>
                        {
                            map.Run(async context =>
                            {
                                // obter a versão do sistema cliente
                                string _appVersion = SmartApp._appVersion;
                                // The root page re-requests this same service through localhost
                                // and passes the body through, so the last-error endpoint decides
                                // what the root shows.
                                var client = new System.Net.Http.HttpClient();
                                var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get,
                                    $"{SmartApp._apiProtocol}://localhost:{SmartApp._apiPort}/api/Log/last-error?appVersion={_appVersion}");
                                // The caller's forwarded protocol and host are passed on so the
                                // inner request is seen as coming through the same proxy.
                                var protocol = context.Request.Headers["X-Forwarded-Proto"] ?? context.Request.Scheme;
                                var host = context.Request.Headers["X-Forwarded"] ?? context.Request.Host.Value;
                                var lang = context.Request.Headers["Accept-Language"];
                                request.Headers.TryAddWithoutValidation("X-Forwarded-Proto", protocol);
                                request.Headers.TryAddWithoutValidation("X-Forwarded", host);

                                // captura idioma se houver e repassa no pipeline
                                if (!string.IsNullOrEmpty(lang))
                                    request.Headers.TryAddWithoutValidation("Accept-Language", lang);
                                var response = await client.SendAsync(request);
                                // A non-success status from the inner call throws here, so the
                                // root request fails rather than relaying an error body.
                                response.EnsureSuccessStatusCode();
                                var responseString = await response.Content.ReadAsStringAsync();
                                context.Response.ContentType = "application/json";
                                await context.Response.WriteAsync(responseString);
                            });
                        });
                    });

                // conterá a url completa
                SmartResp.Data = $"SUCESSO: Servidor Rest iniciado em:{baseAddress}";
            }
            catch (Exception e)
            {
                // Start never throws; callers must check Status, with the exception itself placed
                // in Data.
                SmartResp.Status = System.Net.HttpStatusCode.InternalServerError;
                SmartResp.Data = e;
                SmartApp.Logger.Error($"Abstração Rest (OWIN) erro:{e.Message} {(e.InnerException != null ? e.InnerException.Message : string.Empty)} {e.StackTrace}");
            }
            return SmartResp;
        }

        /// <summary>
        /// Encerra as conexões
        /// Limpar instancia de objetos
        /// </summary>
        public SmartResponse Stop()
        {
            // Stop may run before Start succeeded, when WebServer is still null.
            if (WebServer != null)
            {
                WebServer.Dispose();
            }
            var SmartResp = new SmartResponse
            {
                Status = HttpStatusCode.OK,
                            };

            return SmartResp;
        }

        /// <summary>
        /// The response from Stop is ignored; only the result of Start is returned.
        /// </summary>
        public SmartResponse Restart()
        {
            var SmartResp = Stop();
            return Start();
        }

    }
}
