/*
 * Groups the web application's startup registrations into extension methods on IServiceCollection,
 * each returning the same collection so the calls can be chained. They cover caching,
 * data-protection keys, session and cookie authentication, MVC with JSON settings, repositories
 * and mappers, the SQLite data layer, a repeating Quartz job, and WebOptimizer script and style
 * bundles. The cookie scheme registered here is the one AccountManagementService signs users into,
 * and the Quartz trigger interval comes from ExamTestRepository.
 */
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Identity;
using System.Net;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization;
using Quartz;
using WebOptimizer;
using WELSAREX.Dal.SelfHosted;
using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Dal.SelfHosted.Models;
using WELSAREX.Dal.SelfHosted.Repositories;
using WELSAREX.Dal.SelfHosted.Repositories.Implementations;
using WELSAREX.Dal.SelfHosted.Services;
using WELSAREX.Models.SelfHosted.Enums;
using WELSAREX.Web.SelfHosted.Helpers.CacheService;
using WELSAREX.Web.SelfHosted.Identity;
using WELSAREX.Web.SelfHosted.Jobs;
using WELSAREX.Web.SelfHosted.Mappers;
using WELSAREX.Web.SelfHosted.Services;
using WELSAREX.Web.SelfHosted.Services.DataUploader;

namespace WELSAREX.Web.SelfHosted.StartupExtensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers an in-process IMemoryCache and an in-memory IDistributedCache. Session state
        /// is stored in the distributed cache, so session data lives only in this process and is
        /// lost on restart.
        /// </summary>
        public static IServiceCollection AddAppCaching(this IServiceCollection services)
        {
            services.AddMemoryCache();
            services.AddDistributedMemoryCache();
            services.AddScoped<IMemoryCacheService, MemoryCacheService>();
            return services;
        }

        public static IServiceCollection AddAppAuthAndSession(this IServiceCollection services)
        {
            // The key folder sits under the current user's application-data folder. Running the
            // app as a different account therefore uses a different key ring.
            string folderPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Koge"
            );

            string dpKeysPath = Path.Combine(folderPath, "dp_keys");
            // CreateDirectory does nothing if the folder already exists. The folder must exist
            // before the key ring can write its key files there.
            Directory.CreateDirectory(dpKeysPath); // If it doesn't exist, create it

            // Persisting the keys lets auth and session cookies issued before a restart still be
            // decrypted afterwards. Deleting this folder or changing the application name
            // invalidates every existing login and session.
            services.AddDataProtection()
                .PersistKeysToFileSystem(new DirectoryInfo(dpKeysPath))
                .SetApplicationName("Koge.SelfHosted");

            services.AddSession(options =>
            {
                options.IdleTimeout = TimeSpan.FromDays(1);    //Set timeout for Session
                // HttpOnly keeps the session cookie out of reach of page scripts; the one-day
                // IdleTimeout is reset by each request that uses the session.
                options.Cookie.HttpOnly = true;
            });

            // "Cookies" is the default cookie scheme name, which is why the SignInAsync call with
            // CookieAuthenticationDefaults.AuthenticationScheme works. Unauthenticated requests to
            // protected endpoints are redirected to /login.
            services.AddAuthentication("Cookies")
                .AddCookie(options =>
                {
                    options.LoginPath = new PathString("/login");
                });

            // Set a limit on the size of a file transfered form the client to the app
            services.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(x =>
            {
                // Both limits are raised to int.MaxValue, about 2 GB, so large uploaded files and
                // long form fields are not rejected by form parsing.
                x.ValueLengthLimit = int.MaxValue;
                x.MultipartBodyLengthLimit = int.MaxValue;
            });

            return services;
        }

        public static IServiceCollection AddAppMvcAndJson(this IServiceCollection services)
        {
            services
                .AddMvc()
                .AddJsonOptions(options =>
                {
                    // A null naming policy keeps C# property and dictionary key names exactly as
                    // declared rather than camel-casing them. Reading is case-sensitive, so
                    // incoming JSON names must match exactly, while trailing commas and comments
                    // in input are tolerated.
                    options.JsonSerializerOptions.PropertyNamingPolicy = null;
                    options.JsonSerializerOptions.PropertyNameCaseInsensitive = false;
                    options.JsonSerializerOptions.WriteIndented = false;
                    options.JsonSerializerOptions.DictionaryKeyPolicy = null;
                    options.JsonSerializerOptions.AllowTrailingCommas = true;
                    options.JsonSerializerOptions.ReadCommentHandling = JsonCommentHandling.Skip;
                })
                .AddRazorPagesOptions(options =>
                {
                    // Makes the /Default page of the ExamNavigation area reachable at the URL
                    // "ExamNavigation" as well as at its default route.
                    options.Conventions.AddAreaPageRoute("ExamNavigation", "/Default", "ExamNavigation");
                });

            services.AddControllersWithViews();
            services.AddControllers();
            services.AddRazorPages();

            // SignalR's JSON hub protocol has its own options and does not pick up the serializer
            // settings above.
            services.AddSignalR();
            return services;
        }

        public static IServiceCollection AddAppRepositoriesAndServices(this IServiceCollection services)
        {
            // Register all repositories
            services.AddRepositories();

            // Register mappers 
            services.AddScoped<IMapper<Blank, BlankModel>, BlankToModelMapper>();
            // Mappers are scoped, so each request gets its own instances.
            services.AddScoped<IMapper<TaskAnswer, TaskAnswerViewModel>, TaskAnswerToViewModelMapper>();

            // Register services
            services.AddScoped<ISpecificationImporter, SpecificationImporter>();
            services.AddScoped<IResultExtractor, ResultExtractor>();
            // The uploader is reached through a factory rather than registered directly, so
            // callers ask the factory for an instance.
            services.AddScoped<IKogeDataUploaderFactory, KogeDataUploaderFactory>();
            
            return services;
        }

        public static IServiceCollection AddSqliteDatabase(
            this IServiceCollection services,
            string connectionString)
        {
            // The connection string is captured once, and the factory, DbGate and database are
            // singletons shared by all requests. Anything these singletons depend on must not be
            // scoped.
            services.AddSingleton<ISqliteConnectionFactory>(_ =>
                new SqliteConnectionFactory(connectionString));
            services.AddSingleton<IDbGate, DbGate>();
            services.AddSingleton<IDatabase, DapperSqliteDatabase>();
            services.AddScoped<IDbUtils, DbUtils>();

            // Registered as a concrete class, so consumers must request KogeDataUploadDal itself,
            // not an interface.
            services.AddScoped<KogeDataUploadDal>();

            return services;
        }

        public static IServiceCollection AddExamDurationQuartz(this IServiceCollection services)
        {
            services.AddQuartz(q =>
            {
                // Lets Quartz build ExamDurationJob through the DI container, so the job's
                // constructor dependencies are resolved from the registrations in this class.
                q.UseMicrosoftDependencyInjectionJobFactory();

                // The job and its trigger are linked only by this key; both must use the same
                // JobKey or the trigger fires nothing.
                var jobKey = new JobKey("ExamDurationJob");

                q.AddJob<ExamDurationJob>(opts =>
                    opts.WithIdentity(jobKey)
                );

                // The trigger fires as soon as the scheduler starts and then every
                // DurationStepSeconds seconds without end. If that value were 5, the job would run
                // at 0 s, 5 s, 10 s and so on.
                q.AddTrigger(opts => opts
                    .ForJob(jobKey)
                    .WithIdentity("ExamDurationJob-trigger")
                    .WithSimpleSchedule(x => x
                        .WithIntervalInSeconds(ExamTestRepository.DurationStepSeconds)
                        .RepeatForever()
                    )
                    .StartNow() // run immediately
                );
            });

            // With WaitForJobsToComplete set to false, application shutdown does not wait for a
            // running ExamDurationJob to finish.
            services.AddQuartzHostedService(opts =>
                opts.WaitForJobsToComplete = false
            );

            return services;
        }

        /// <summary>
        ///     Add WebOptimizer bundlings.
        /// </summary>
        public static IServiceCollection AddWebOptimizer(this IServiceCollection services)
        {
            // Each bundle is served at its first argument and built by concatenating and minifying
            // the listed files in the order given. A file that uses another library must therefore
            // come after that library in its list.
            services.AddWebOptimizer(pipeline =>
            {
                pipeline.AddJavaScriptBundle(
                    "/bundles/common",
                    "ScriptsApp/common/browser-detection.js",
                    "Scripts/es6-shim/es6-shim.min.js",
                    "Scripts/linqjs/linq.js",
                    "Scripts/fastclick.js",
                    "ScriptsApp/utils.js",
                    "ScriptsApp/global.context.js",
                    "ScriptsApp/common.js"
                );

                // jQuery comes first because the plugins and task scripts listed after it extend
                // or call it.
                pipeline.AddJavaScriptBundle(
                    "/bundles/task-common",
                    "Scripts/jquery/jquery-2.2.3.min.js",
                    "Scripts/jquery/jquery.mousewheel.min.js",
                    "Scripts/jquery/jquery.mCustomScrollbar.min.js",
                    "Scripts/jquery/jquery.custom-scroll.js",
                    "Scripts/jquery-range/jquery.range.js",
                    "ScriptsApp/tasks/task-common.js",
                    "ScriptsApp/audio-player/audio-player.js"
                );

                pipeline.AddJavaScriptBundle(
                    "/bundles/task-helper",
                    "ScriptsApp/common/task-helper.js"
                );

                pipeline.AddJavaScriptBundle(
                    "/bundles/chosen",
                    "Scripts/chosen/chosen.jquery.js",
                    "Scripts/chosen/chosen.scroll.js"
                );

                // Style sheets for the shared task bundle; they are served under /Content instead
                // of /bundles.
                pipeline.AddCssBundle(
                    "/Content/task-common",
                    "Content/jquery/jquery.mCustomScrollbar.css",
                    "Scripts/jquery-range/jquery.range.css",
                    "ScriptsApp/audio-player/audio-player.css",
                    "Content/tasks/hint.css"
                );

                // The module script comes first, before the components and services that follow
                // it.
                pipeline.AddJavaScriptBundle(
                    "/bundles/js/exam-test",
                    "/ScriptsApp/common/module.js",
                    "/ScriptsApp/common/chosen.js",
                    "/ScriptsApp/common/chosen-ipad-fix.js",
                    "/ScriptsApp/common/custom-scroll.js",
                    "/ScriptsApp/common/task-helper.js",
                    "/ScriptsApp/common/content-parts-parser.js",
                    "/ScriptsApp/common/uiHelpers.js",
                    "/ScriptsApp/KimTemplate/common/framePositionHelper.js",
                    "/ScriptsApp/KimTemplate/common/iframeOnload.js",
                    "/ScriptsApp/common/prevent-overscroll.js",
                    "/ScriptsApp/common/registrationCode/registrationCode.com.js",
                    "/ScriptsApp/utils/pluralize.js",
                    "/ScriptsApp/exam-test/exam-test.mod.js",
                    "/ScriptsApp/exam-test/exam-test.com.js",
                    "/ScriptsApp/exam-test/exam-test-tools.srv.js",
                    "/ScriptsApp/exam-test/exam-test.srv.js",
                    "/ScriptsApp/exam-test/exam-test-group/exam-test-group.com.js",
                    "/ScriptsApp/exam-test/exam-test-subject/exam-test-subject.com.js",
                    "/ScriptsApp/exam-test/exam-test-variant/exam-test-variant.com.js",
                    "/ScriptsApp/exam-test/exam-test-variant/exam-test-variant-confirm-info-dialog.js",
                    "/ScriptsApp/exam-test/exam-test-work/exam-test-work-blanks.js",
                    "/ScriptsApp/exam-test/exam-test-work/exam-test-input-type-dialog.js",
                    "/ScriptsApp/exam-test/exam-test-work/exam-test-work-pause-dialog.js",
                    "/ScriptsApp/exam-test/exam-test-work/exam-test-voice-prepare-dialog.js",
                    "/Scripts/jquery/jquery.svg.js",
                    "/ScriptsApp/audio-player/audio-player.js",
                    "/Scripts/jquery-range/jquery.range.js"
                );

                // Each task type gets its own script bundle and a matching style bundle, and every
                // style bundle also includes the shared AnyTestSpecial.css.
                pipeline.AddJavaScriptBundle("/bundles/js/RadioButtonTest",
                    "/bundles/js/RadioButtonTest.js");
                pipeline.AddCssBundle("/bundles/css/RadioButtonTest",
                    "bundles/css/RadioButtonTest.css", "bundles/css/AnyTestSpecial.css");

                pipeline.AddJavaScriptBundle("/bundles/js/InputTextTest",
                    "/bundles/js/InputTextTest.js");
                pipeline.AddCssBundle("/bundles/css/InputTextTest",
                    "bundles/css/InputTextTest.css", "bundles/css/AnyTestSpecial.css");

                pipeline.AddJavaScriptBundle("/bundles/js/DragDropTest",
                    "/bundles/js/DragDropTest.js");
                pipeline.AddCssBundle("/bundles/css/DragDropTest",
                    "bundles/css/DragDropTest.css", "bundles/css/AnyTestSpecial.css");

                pipeline.AddJavaScriptBundle("/bundles/js/InputTextManyTest",
                    "/bundles/js/InputTextManyTest.js");
                pipeline.AddCssBundle("/bundles/css/InputTextManyTest",
                    "bundles/css/InputTextManyTest.css", "bundles/css/AnyTestSpecial.css");

                pipeline.AddJavaScriptBundle("/bundles/js/InputRichTextTest",
                    "/bundles/js/InputRichTextTest.js");
                // The rich-text input bundle, like the upload bundle below, adds one more
                // task-specific style sheet after the shared one.
                pipeline.AddCssBundle("/bundles/css/InputRichTextTest",
                    "bundles/css/InputRichTextTest.css", "bundles/css/AnyTestSpecial.css", "bundles/css/InputRichTextTestSpecial.css");

                pipeline.AddJavaScriptBundle("/bundles/js/CheckBoxTest",
                    "/bundles/js/CheckBoxTest.js");
                pipeline.AddCssBundle("/bundles/css/CheckBoxTest",
                    "bundles/css/CheckBoxTest.css", "bundles/css/AnyTestSpecial.css");

                pipeline.AddJavaScriptBundle("/bundles/js/UploadTest",
                    "/bundles/js/UploadTest.js");
                pipeline.AddCssBundle("/bundles/css/UploadTest",
                    "bundles/css/UploadTest.css", "bundles/css/AnyTestSpecial.css", "bundles/css/UploadTestSpecial.css");

                pipeline.AddJavaScriptBundle("/bundles/js/AudioTest",
                    "/bundles/js/AudioTest.js");
                pipeline.AddCssBundle("/bundles/css/AudioTest",
                    "bundles/css/AudioTest.css", "bundles/css/AnyTestSpecial.css");

                pipeline.AddJavaScriptBundle("/bundles/js/DropdownKimTest",
                    "/bundles/js/DropdownKimTest.js");
                // The last pair of task bundles; a new task type needs its own JavaScript and CSS
                // pair added in the same way.
                pipeline.AddCssBundle("/bundles/css/DropdownKimTest",
                    "bundles/css/DropdownKimTest.css", "bundles/css/AnyTestSpecial.css");
            });

            return services;
        }
    }
}
