// A plain stand-in for the platform's four services (rioda, riose, rioxo, riota), not the platform:
// it keeps everything in memory for the life of one process and answers the routes the driver
// calls, computing each answer from what it was sent and what it holds. Seed: usecases.json.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace PlatformStandIn
{
    public class Program
    {
        public static readonly string[] SERVICE_BASES = { "/r-ioda", "/r-iose", "/r-ioxo", "/r-iota" };

        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        /// <summary>
        /// Builds the stand-in; it listens on the platform's default ports unless --urls is given.
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            if (builder.Configuration["urls"] == null)
                builder.WebHost.UseUrls("http://127.0.0.1:9102", "http://127.0.0.1:9110", "http://127.0.0.1:9126", "http://127.0.0.1:9108");
            WebApplication app = builder.Build();
            app.UseWebSockets();
            // Every route answers with or without its service base in front, on every port.
            app.Use(async (context, next) =>
            {
                bool stripped = true;
                while (stripped)
                {
                    stripped = false;
                    foreach (string serviceBase in SERVICE_BASES)
                    {
                        if (context.Request.Path.StartsWithSegments(serviceBase, out PathString rest))
                        {
                            context.Request.Path = rest;
                            stripped = true;
                        }
                    }
                }
                await next();
            });
            app.UseRouting();
            new Platform(Path.Combine(AppContext.BaseDirectory, "usecases.json")).Map(app);
            return app;
        }
    }
}
