/*
 * Registers the station's services and builds the request pipeline. It then creates the SQLite
 * database, hands the resolved IDatabase to IdentityUserManager, maps the endpoints and opens the
 * Electron window on the login page.
 */
using ElectronSharp.API;
using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Web.SelfHosted.Extensions;
using WELSAREX.Web.SelfHosted.Identity;
using WELSAREX.Web.SelfHosted.Middlewares;
using WELSAREX.Web.SelfHosted.StartupExtensions;
using AppServices = WELSAREX.Web.SelfHosted.StartupExtensions.ServiceCollectionExtensions;

namespace WELSAREX.Web.SelfHosted
{
    /// <summary>
    /// Services and request pipeline of the station's web host.
    /// </summary>
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            // The root namespace holds same-named extensions; the StartupExtensions ones are the fuller set.
            AppServices.AddAppCaching(services);
            AppServices.AddAppAuthAndSession(services);
            AppServices.AddAppMvcAndJson(services);
            services.AddAppRepositoriesAndServices();
            services.AddSqliteDatabase(Configuration.GetConnectionString("Sqlite"));
            services.AddExamDurationQuartz();
            services.AddWebOptimizer();
        }

        public void Configure(IApplicationBuilder app, Microsoft.AspNetCore.Hosting.IHostingEnvironment env)
        {
            // Components run in registration order, and each one added here wraps every later one,
            // including ExceptionHandlingMiddleware and the endpoints.
            app.UseAppErrorHandling(env);
            app.UseWebOptimizer();
            app.UseAppStaticFiles();
            app.UseAppRouting();
            app.UseAppSession();
            app.UseAppAuth();
            app.UseAppRequestLogging();
            app.UseMiddleware<ExceptionHandlingMiddleware>();

            app.EnsureSqliteDatabaseInitialized(Configuration["Sqlite:File"]);
            // IdentityUserManager.Create passes this static to each new manager. It is set right
            // after EnsureSqliteDatabaseInitialized and before the endpoints can serve a sign-in.
            IdentityUserManager.Database = app.ApplicationServices.GetRequiredService<IDatabase>();

            app.UseEndpoints(endpoints => endpoints.MapAppEndpoints());

            // Not awaited: Configure returns while the window opens on the login page, at the
            // Kestrel port taken from configuration.
            Electron.WindowManager.CreateWindowAsync($"http://localhost:{Configuration["Kestrel:Port"]}/login");
        }
    }
}
