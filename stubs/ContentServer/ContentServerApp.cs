// Stand-in for the content server (http://content.example/): ASP.NET Core static files on 127.0.0.1,
// reached as an HTTP proxy, so every request path is served from the content root whatever its host.
using System;
using System.IO;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;

public static class ContentServerApp
{
    // stubs/content, copied next to the program.
    public static string DefaultContentRoot { get { return Path.Combine(AppContext.BaseDirectory, "content"); } }

    public static WebApplication Start(int port, string contentRoot)
    {
        contentRoot = Path.GetFullPath(contentRoot);
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = contentRoot });
        builder.Logging.ClearProviders();
        builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, port));
        var app = builder.Build();
        var files = new PhysicalFileProvider(contentRoot);
        var types = new FileExtensionContentTypeProvider();
        app.UseDefaultFiles(new DefaultFilesOptions { FileProvider = files });
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = files,
            ServeUnknownFileTypes = true,
            OnPrepareResponse = ctx =>
            {
                // "x.json.gz" is the gzip-encoded "x.json".
                string name = ctx.File.Name;
                if (!name.EndsWith(".gz")) return;
                string type;
                ctx.Context.Response.Headers.ContentEncoding = "gzip";
                ctx.Context.Response.ContentType = types.TryGetContentType(name.Substring(0, name.Length - 3), out type) ? type : "application/octet-stream";
            }
        });
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    public static void Stop(WebApplication app)
    {
        app.StopAsync().GetAwaiter().GetResult();
        app.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }
}
