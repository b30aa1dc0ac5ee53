/*
 * Splits service registration into three chainable extension methods. The first adds caching, the
 * second adds sessions, cookie authentication and form limits, and the third adds MVC, Razor Pages
 * and SignalR with JSON settings.
 */
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.DependencyInjection;
using WELSAREX.Web.SelfHosted.Helpers.CacheService;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Text.Json;

namespace WELSAREX.Web.SelfHosted
{
	public static class ServiceCollectionExtensions
	{
		public static IServiceCollection AddAppCaching(this IServiceCollection services)
		{
			// кеш для оптимизации запросов к бд
			services.AddMemoryCache();
			// Session state is stored through IDistributedCache, and this in-process
			// implementation supplies it.
			services.AddDistributedMemoryCache();
			// Scoped, so each request gets its own instance.
			services.AddScoped<IMemoryCacheService, MemoryCacheService>();
			return services;
		}

		public static IServiceCollection AddAppAuthAndSession(this IServiceCollection services)
		{
			// поддержка сессий для авторизованных пользователей
			services.AddSession(options =>
			{
				// A session is discarded after one day without requests; each request resets the
				// timer.
				options.IdleTimeout = TimeSpan.FromDays(1);
				options.Cookie.HttpOnly = true;
			});

			services.AddAuthentication("Cookies")
				.AddCookie(options =>
				{
					// Unauthenticated requests to protected endpoints are redirected to this path.
					options.LoginPath = new PathString("/login");
				});
			services.Configure<FormOptions>(x =>
			{
				// These raise the form value and multipart limits to their maximum; the request
				// body limit set on Kestrel in Program still applies separately.
				x.ValueLengthLimit = Int32.MaxValue;
				x.MultipartBodyLengthLimit = Int32.MaxValue;
			});

			return services;
		}

		public static IServiceCollection AddAppMvcAndJson(this IServiceCollection services)
		{
			services
				.AddMvc()
				.AddJsonOptions(options =>
				{
					// Null policies keep C# property and dictionary key names exactly as declared,
					// and incoming JSON names must match them case for case.
					options.JsonSerializerOptions.PropertyNamingPolicy = null;
					options.JsonSerializerOptions.PropertyNameCaseInsensitive = false;
					options.JsonSerializerOptions.WriteIndented = false;
					options.JsonSerializerOptions.DictionaryKeyPolicy = null;
					// Input containing trailing commas or comments is accepted.
					options.JsonSerializerOptions.AllowTrailingCommas = true;
					options.JsonSerializerOptions.ReadCommentHandling = JsonCommentHandling.Skip;
				})
				.AddRazorPagesOptions(options =>
				{
					// Serves the /Default page of the ExamNavigation area at the route
					// ExamNavigation.
					options.Conventions.AddAreaPageRoute("ExamNavigation", "/Default", "ExamNavigation");
				});
			services.AddControllersWithViews();
			services.AddControllers();
			services.AddRazorPages();
			services.AddSignalR();

			return services;
		}
	}
}
