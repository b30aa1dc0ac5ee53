using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;

namespace WELSAREX.Web.SelfHosted.Extensions
{
    /// <summary>
    /// Набор расширений для добавления кастомных middleware-компонент приложения.
    /// </summary>
    public static class AppApplicationBuilderExtensions
    {
        /// <summary>
        /// Добавление компоненты обработки ошибок приложения.
        /// </summary>
        /// <param name="app">Сборщик приложения.</param>
        /// <param name="env">Окружение выполнения.</param>
        /// <returns></returns>
        public static IApplicationBuilder UseAppErrorHandling(this IApplicationBuilder app, Microsoft.AspNetCore.Hosting.IHostingEnvironment env)
        {
            // обработка исключений
            if (env.IsDevelopment())
            {
                // The detailed exception page is only used in Development, because it shows stack
                // traces.
                app.UseDeveloperExceptionPage();
            }
            else
            {
                // Other environments re-execute the request at /Home/Error. That path has to
                // resolve to an action, or the error page itself fails.
                app.UseExceptionHandler("/Home/Error");
            }

            return app;
        }

        /// <summary>
        /// Добавление компоненты работы со статическими файлами.
        /// </summary>
        /// <param name="app">Сборщик приложения.</param>
        /// <returns></returns>
        public static IApplicationBuilder UseAppStaticFiles(this IApplicationBuilder app)
        {
            return app.UseStaticFiles();
        }

        /// <summary>
        /// Добавление компоненты системы маршрутизации.
        /// </summary>
        /// <param name="app">Сборщик приложения.</param>
        /// <returns></returns>
        public static IApplicationBuilder UseAppRouting(this IApplicationBuilder app)
        {
            return app.UseRouting();
        }

        /// <summary>
        /// Добавление компоненты системы аутентификации и авторизации.
        /// </summary>
        /// <param name="app">Сборщик приложения.</param>
        /// <returns></returns>
        public static IApplicationBuilder UseAppAuth(this IApplicationBuilder app)
        {
            // Authentication must come before authorization, so that the policies see the
            // signed-in user. Both must sit between UseRouting and the endpoints.
            app.UseAuthentication();
            app.UseAuthorization();
            return app;
        }
        /// <summary>
        /// Session only reaches handlers that run after this call, so it must be registered before
        /// the endpoints that read it.
        /// </summary>
        public static IApplicationBuilder UseAppSession(this IApplicationBuilder app)
        {
            app.UseSession();
            return app;
        }
        /// <summary>
        /// Logs every request on the way in and its status on the way out. Put it early in the
        /// pipeline so it wraps everything after it.
        /// </summary>
        public static IApplicationBuilder UseAppRequestLogging(this IApplicationBuilder app)
        {
            return app.Use(async (ctx, next) =>
            {
                var logger = ctx.RequestServices.GetRequiredService<Microsoft.Extensions.Logging.ILoggerFactory>().CreateLogger("Request");
                logger.LogInformation("HTTP {Method} {Path}", ctx.Request.Method, ctx.Request.Path);
                try
                {
                    await next();
                    // The status is read after next() has returned, so it is the final status set
                    // further down the pipeline.
                    logger.LogInformation("HTTP {StatusCode} {Method} {Path}", ctx.Response.StatusCode, ctx.Request.Method, ctx.Request.Path);
                }
                catch (Exception ex)
                {
                    // The error is logged and then rethrown, so the exception handler still
                    // produces the response.
                    logger.LogError(ex, "HTTP failed {Method} {Path}", ctx.Request.Method, ctx.Request.Path);
                    throw;
                }
            });
        }
    }
}
