// Stands in for Owin (IAppBuilder) and Katana's app builder extensions: a middleware chain run per request.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>Adds a middleware; it calls next() to hand the request to the rest of the chain.</summary>
        IAppBuilder Use(Func<IOwinContext, Func<Task>, Task> middleware);

        /// <summary>A new, empty builder for a branch.</summary>
        IAppBuilder New();

        /// <summary>Joins the middlewares into one function; a request no middleware answers gets 404.</summary>
        Func<IOwinContext, Task> Build();
    }

    internal sealed class AppBuilder : IAppBuilder
    {
        readonly List<Func<IOwinContext, Func<Task>, Task>> _middlewares = new List<Func<IOwinContext, Func<Task>, Task>>();

        public IAppBuilder Use(Func<IOwinContext, Func<Task>, Task> middleware)
        {
            _middlewares.Add(middleware);
            return this;
        }

        public IAppBuilder New() => new AppBuilder();

        public Func<IOwinContext, Task> Build()
        {
            Func<IOwinContext, Task> app = context =>
            {
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            };
            for (int i = _middlewares.Count - 1; i >= 0; i--)
            {
                var middleware = _middlewares[i];
                var next = app;
                app = context => middleware(context, () => next(context));
            }
            return app;
        }
    }

    public static class AppBuilderExtensions
    {
        /// <summary>Ends the chain: the handler answers every request that reaches it.</summary>
        public static void Run(this IAppBuilder app, Func<IOwinContext, Task> handler)
        {
            app.Use((context, next) => handler(context));
        }

        /// <summary>
        /// Requests whose path starts with <paramref name="pathMatch"/> (whole segments, any case) go to the branch,
        /// with the match moved from Path to PathBase; others go on down the chain. An empty match takes every request.
        /// </summary>
        public static IAppBuilder Map(this IAppBuilder app, string pathMatch, Action<IAppBuilder> configuration)
        {
            var match = new PathString(pathMatch);
            var branchBuilder = app.New();
            configuration(branchBuilder);
            var branch = branchBuilder.Build();
            return app.Use(async (context, next) =>
            {
                if (!context.Request.Path.StartsWithSegments(match, out var remaining))
                {
                    await next();
                    return;
                }
                PathString path = context.Request.Path, pathBase = context.Request.PathBase;
                context.Request.PathBase = pathBase + match;
                context.Request.Path = remaining;
                try
                {
                    await branch(context);
                }
                finally
                {
                    context.Request.PathBase = pathBase;
                    context.Request.Path = path;
                }
            });
        }
    }
}
