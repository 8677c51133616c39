// Stands in for Microsoft.Owin.StaticFiles and Microsoft.Owin.FileSystems: serves files of a folder under a request path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;

namespace Microsoft.Owin.FileSystems
{
    public class PhysicalFileSystem
    {
        public PhysicalFileSystem(string root)
        {
            Root = Path.GetFullPath(root);
        }

        public string Root { get; }

        /// <summary>The full path of <paramref name="subpath"/> under Root, or null when it would leave Root.</summary>
        public string GetFullPath(string subpath)
        {
            string full = Path.GetFullPath(Path.Combine(Root, (subpath ?? string.Empty).TrimStart('/')));
            string root = Root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return full == Root || full.StartsWith(root, StringComparison.Ordinal) ? full : null;
        }
    }
}

namespace Microsoft.Owin.StaticFiles
{
    public class FileServerOptions
    {
        public PhysicalFileSystem FileSystem { get; set; }
        public PathString RequestPath { get; set; } = PathString.Empty;
        /// <summary>A request for a folder gets its default.htm(l) or index.htm(l).</summary>
        public bool EnableDefaultFiles { get; set; }
        /// <summary>Kept for the callers; folder listings are never served.</summary>
        public bool EnableDirectoryBrowsing { get; set; }
    }
}

namespace Owin
{
    public static class FileServerExtensions
    {
        static readonly string[] DefaultFiles = { "default.htm", "default.html", "index.htm", "index.html" };

        /// <summary>
        /// This table is far shorter than Katana's default content type provider; a file whose
        /// extension is not listed is not served, and the request goes on down the chain.
        /// </summary>
        static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [".html"] = "text/html", [".htm"] = "text/html", [".css"] = "text/css", [".js"] = "application/javascript",
            [".json"] = "application/json", [".map"] = "application/json", [".xml"] = "text/xml", [".txt"] = "text/plain",
            [".png"] = "image/png", [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".gif"] = "image/gif",
            [".svg"] = "image/svg+xml", [".ico"] = "image/x-icon", [".woff"] = "font/woff", [".woff2"] = "font/woff2",
            [".ttf"] = "font/ttf", [".pdf"] = "application/pdf",
        };

        /// <summary>
        /// GET/HEAD requests under RequestPath are answered from the folder when the file exists and its type is known;
        /// a folder requested without its trailing '/' is redirected to it. Anything else goes on down the chain.
        /// </summary>
        public static IAppBuilder UseFileServer(this IAppBuilder app, FileServerOptions options)
        {
            return app.Use(async (context, next) =>
            {
                var request = context.Request;
                if ((request.Method == "GET" || request.Method == "HEAD") && options.FileSystem != null &&
                    request.Path.StartsWithSegments(options.RequestPath, out var subpath))
                {
                    string file = options.FileSystem.GetFullPath(subpath.Value);
                    if (file != null && Directory.Exists(file) && options.EnableDefaultFiles)
                    {
                        string folder = file;
                        file = null;
                        foreach (string name in DefaultFiles)
                        {
                            if (!File.Exists(Path.Combine(folder, name))) continue;
                            if (!request.Path.Value.EndsWith("/"))
                            {
                                // This redirect is a 302 through Redirect, while Katana's default
                                // files middleware answers a folder without its trailing slash
                                // with 301.
                                context.Response.Redirect(request.PathBase.Value + request.Path.Value + "/" + request.Uri.Query);
                                return;
                            }
                            file = Path.Combine(folder, name);
                            break;
                        }
                    }
                    if (file != null && File.Exists(file) && ContentTypes.TryGetValue(Path.GetExtension(file), out string contentType))
                    {
                        // Only status, type and length are set: no Last-Modified or ETag is sent,
                        // and conditional or range requests get the whole file, unlike Katana's
                        // static file middleware.
                        context.Response.StatusCode = 200;
                        context.Response.ContentType = contentType;
                        context.Response.ContentLength = new FileInfo(file).Length;
                        if (request.Method == "GET")
                        {
                            using (var stream = File.OpenRead(file))
                                await stream.CopyToAsync(context.Response.Body);
                        }
                        return;
                    }
                }
                await next();
            });
        }
    }
}
