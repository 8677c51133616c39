// Stands in for Microsoft.Owin.Hosting (WebApp) and Microsoft.Owin.Host.HttpListener: serves the built chain over HttpListener.
using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Owin;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>
        /// Builds the chain with <paramref name="startup"/> and listens on <paramref name="url"/> (an HttpListener
        /// prefix: "+" or "*" as host takes every name). Disposing the result stops the listener.
        /// </summary>
        public static IDisposable Start(string url, Action<IAppBuilder> startup)
        {
            var builder = new AppBuilder();
            startup(builder);
            return new ListenerHost(url.EndsWith("/") ? url : url + "/", builder.Build());
        }
    }

    internal sealed class ListenerHost : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly Func<IOwinContext, Task> _app;

        public ListenerHost(string prefix, Func<IOwinContext, Task> app)
        {
            _app = app;
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(AcceptAsync);
        }

        async Task AcceptAsync()
        {
            while (true)
            {
                HttpListenerContext listenerContext;
                try
                {
                    listenerContext = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                // Each request is handed off with no cap on how many run at once, whereas Katana's
                // HttpListener host limits concurrent requests.
                _ = Task.Run(() => HandleAsync(listenerContext));
            }
        }

        async Task HandleAsync(HttpListenerContext listenerContext)
        {
            var context = new OwinContext(listenerContext);
            try
            {
                await _app(context);
            }
            catch (Exception e)
            {
                Trace.TraceError("OWIN request {0} {1} failed: {2}", context.Request.Method, context.Request.Uri, e);
                if (!((OwinResponse)context.Response).Started)
                    context.Response.StatusCode = 500;
            }
            finally
            {
                listenerContext.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
