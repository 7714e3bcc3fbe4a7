// Stands in for the servers the app talks to and that can't be had here (see README): the ERP web API
// with its SignalR hub /ebshub, the messaging API with its hub and the chat and news-feed pages, and
// the licence API, which refuses every request. HTTPS on loopback only, with the certificate that
// certs.sh makes. It holds no answers of its own: only what clients store in it and what a seed file
// supplies.
//
// Settings (command line "--ErpPort 7300", or environment RALRIVIO_SERVERS_ERPPORT=7300):
//   Host (127.0.0.1), ErpPort (7300), MessagingPort (7301), LicensePort (7302),
//   Certs (folder with server.crt and server.key; default stubs/Servers/.certs),
//   Data (folder of store.json; default stubs/Servers/.data), Seed (a seed file, see Store.cs),
//   TokenSeconds (lifetime of a login token; 0 = no end).
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Servers
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            builder.Configuration.AddEnvironmentVariables("RALRIVIO_SERVERS_").AddCommandLine(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var config = builder.Configuration;
            var home = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../.."));
            var host = IPAddress.Parse(config["Host"] ?? "127.0.0.1");
            if (!IPAddress.IsLoopback(host)) throw new ArgumentException("Host must be a loopback address");
            int erpPort = int.Parse(config["ErpPort"] ?? "7300"), messagingPort = int.Parse(config["MessagingPort"] ?? "7301"), licensePort = int.Parse(config["LicensePort"] ?? "7302");
            var certs = config["Certs"] ?? Path.Combine(home, ".certs");
            var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(certs, "server.crt"), Path.Combine(certs, "server.key"));
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                foreach (var port in new[] { erpPort, messagingPort, licensePort })
                    kestrel.Listen(host, port, listen => listen.UseHttps(certificate));
            });
            builder.Services.AddSignalR();

            var schema = new Schema();
            var store = new Store(config["Data"] ?? Path.Combine(home, ".data"), config["Seed"], schema);
            var erp = new ErpApi(store, schema, int.Parse(config["TokenSeconds"] ?? "0"));
            var messaging = new Messaging(store, schema);

            var app = builder.Build();
            app.Use(async (ctx, next) =>
            {
                // the licence API refuses every request
                if (ctx.Connection.LocalPort == licensePort) ctx.Response.StatusCode = StatusCodes.Status403Forbidden;
                else await next();
                Console.WriteLine($"{ctx.Connection.LocalPort} {ctx.Request.Method} {ctx.Request.Path} -> {ctx.Response.StatusCode}");
            });
            app.UseWebSockets();
            app.MapHub<EbsHub>("/ebshub").RequireHost($"*:{erpPort}");
            app.Map("/api/{**path}", erp.Handle).RequireHost($"*:{erpPort}");
            app.MapHub<ChatHub>("/chathub").RequireHost($"*:{messagingPort}");
            app.Map("/{**path}", messaging.Handle).RequireHost($"*:{messagingPort}");

            await app.StartAsync();
            Console.WriteLine($"Servers ready: erp https://{host}:{erpPort} messaging https://{host}:{messagingPort} licence https://{host}:{licensePort}");
            await app.WaitForShutdownAsync();
        }
    }
}
