/*
 * Starts the self-hosted web server. Main loads appsettings.json from the working directory into
 * the static Configuration, hooks a fatal logger for unhandled exceptions, then builds and runs
 * the host. BuildWebHost sets up Electron integration, the Startup class, a loopback-only Kestrel
 * listener with tight limits, and NLog as the only logging provider. KestrelPort reads
 * Configuration on every use, so Configuration must be built before BuildWebHost runs.
 */
using ElectronSharp.API;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using WELSAREX.Web.SelfHosted.Services;
using NLog.Extensions.Logging;
using System;
using System.IO;

namespace WELSAREX.Web.SelfHosted
{
    public class Program
    {
        public static IConfiguration Configuration { get; set; }





        public static void Main(string[] args)
        {

            IConfigurationBuilder builder = new ConfigurationBuilder()
               .SetBasePath(Directory.GetCurrentDirectory())
               .AddJsonFile("appsettings.json");

            // This must happen before the port is logged and before BuildWebHost, because
            // KestrelPort reads from Configuration and fails while it is null.
            Configuration = builder.Build();

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            LogService.Log.Warn($"ЗАГРУЗКА СЕРВЕРА (порт {KestrelPort})");

			BuildWebHost(args).Run();
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogService.Log.Fatal(e.ExceptionObject);
		}


		/// <summary>
		/// A missing Kestrel:Port key yields null, which Convert.ToInt32 turns into 0.
		/// </summary>
		private static int KestrelPort => Convert.ToInt32(Configuration["Kestrel:Port"]);

        public static IHost BuildWebHost(string[] args)
        {
			return Host
				 .CreateDefaultBuilder(args)
				 .ConfigureWebHostDefaults(webBuilder =>
				 {
					 webBuilder.UseElectron(args);
           Electron.ReadAuth();
           webBuilder.UseStartup<Startup>();
           Console.WriteLine(KestrelPort);
           webBuilder
						 .UseKestrel(options =>
						 {
							 options.Limits.MaxConcurrentConnections = 100;
							 // 100 * 1024 = 102,400 bytes per request body.
							 options.Limits.MaxRequestBodySize = 100 * 1024;
							 // After a 10-second grace period, a client that sends slower than 100
							 // bytes per second is dropped.
							 options.Limits.MinRequestBodyDataRate =
								 new Microsoft.AspNetCore.Server.Kestrel.Core.MinDataRate(100, TimeSpan.FromSeconds(10));
							 options.Limits.MinResponseDataRate =
								 new Microsoft.AspNetCore.Server.Kestrel.Core.MinDataRate(100, TimeSpan.FromSeconds(10));
							 options.Listen(System.Net.IPAddress.Loopback, KestrelPort);
						 })
                         .UseUrls("http://localhost:5736/login");
                     })
				 .ConfigureLogging((logging) => {
           // Removes the default providers so log output goes only through NLog.
           logging.ClearProviders();
					logging.AddNLog();            // нужен вывод в nLog
				})
				.Build();
        }


    }
}
