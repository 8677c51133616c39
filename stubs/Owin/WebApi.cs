// Stands in for Microsoft.AspNet.WebApi.Owin: hands each request to System.Web.Http.HttpServer and writes its answer back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;
using Microsoft.Owin;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        internal const string OwinContextKey = "MS_OwinContext";

        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            var invoker = new HttpMessageInvoker(new HttpServer(configuration));
            return app.Use(async (context, next) =>
            {
                var owinRequest = context.Request;
                var request = new HttpRequestMessage(new HttpMethod(owinRequest.Method), owinRequest.Uri)
                {
                    Content = new StreamContent(owinRequest.Body)
                };
                foreach (var header in owinRequest.Headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                // The body is buffered, as the OWIN Web API host does, so filters and binding can each read it.
                await request.Content.LoadIntoBufferAsync();
                request.Properties[OwinContextKey] = context;
                var policy = configuration.IncludeErrorDetailPolicy;
                request.SetRequestContext(new HttpRequestContext
                {
                    Configuration = configuration,
                    Principal = owinRequest.User,
                    IsLocal = owinRequest.IsLocal,
                    IncludeErrorDetail = policy == IncludeErrorDetailPolicy.Always ||
                                         (policy != IncludeErrorDetailPolicy.Never && owinRequest.IsLocal),
                    VirtualPathRoot = owinRequest.PathBase.HasValue ? owinRequest.PathBase.Value : "/",
                    Url = new UrlHelper(request)
                });

                // The request is sent with CancellationToken.None, so a client disconnect does not
                // cancel the Web API pipeline, unlike the Katana adapter, which passes the
                // request's cancellation token.
                using (request)
                using (var response = await invoker.SendAsync(request, CancellationToken.None))
                {
                    var owinResponse = context.Response;
                    owinResponse.StatusCode = (int)response.StatusCode;
                    owinResponse.ReasonPhrase = response.ReasonPhrase;
                    IEnumerable<KeyValuePair<string, IEnumerable<string>>> headers = response.Headers;
                    if (response.Content != null)
                    {
                        owinResponse.ContentLength = response.Content.Headers.ContentLength;
                        headers = headers.Concat(response.Content.Headers);
                    }
                    foreach (var header in headers)
                    {
                        if (header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) ||
                            header.Key.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                            continue;
                        if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                            owinResponse.ContentType = string.Join(", ", header.Value);
                        else
                            foreach (string value in header.Value)
                                owinResponse.Headers.Append(header.Key, value);
                    }
                    if (response.Content != null)
                        await response.Content.CopyToAsync(owinResponse.Body);
                }
            });
        }
    }
}

namespace System.Net.Http
{
    public static class OwinHttpRequestMessageExtensions
    {
        /// <summary>The OWIN context of a request that came in through UseWebApi; null otherwise.</summary>
        public static IOwinContext GetOwinContext(this HttpRequestMessage request)
        {
            return request.Properties.TryGetValue(Owin.WebApiAppBuilderExtensions.OwinContextKey, out object context) ? context as IOwinContext : null;
        }
    }
}
