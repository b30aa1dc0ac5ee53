/*
 * Registers the app's endpoints: two SignalR hubs, then conventional routes that send whole URL
 * subtrees to single actions, and finally the attribute-routed controllers. Each catch-all {*url}
 * segment captures any remaining path, possibly empty. So examresults, examresults/5 and
 * examresults/5/details all reach the same action and view.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using WELSAREX.Web.SelfHosted.Hubs;
using System;

namespace WELSAREX.Web.SelfHosted.Extensions
{
    /// <summary>
    /// Набор расширений для добавления и конфигурации точек входа приложения.
    /// </summary>
    public static class EndpointRouteBuilderExtensions
    {
        /// <summary>
        /// Добавление и конфигурации точек входа приложения.
        /// </summary>
        /// <param name="endpoints">Интерфейс сборщика точек входа.</param>
        /// <returns></returns>
        public static IEndpointRouteBuilder MapAppEndpoints(this IEndpointRouteBuilder endpoints)
        {
            // Each hub class is mapped once, at its own path.
            endpoints.MapHub<NotificationHub>("NotificationHub");
            endpoints.MapHub<ExamWorkHub>("ExamWorkHub");

            endpoints.MapControllerRoute(
                name: "Login",
                pattern: "login",
                new { controller = "Account", action = "Index" });
            endpoints.MapControllerRoute(
                name: "ExamTest",
                pattern: "exam/test/{*url}",
                new { controller = "Exam", action = "Test" });

            // The type and filename segments become route values for KimTemplate.GetFile, e.g.
            // bundles/css/site.css gives type "css" and filename "site.css".
            endpoints.MapControllerRoute(name: "files",
                pattern: "bundles/{type}/{filename}",
                new { controller = "KimTemplate", action = "GetFile" });

            endpoints.MapControllerRoute(
            name: "ExamSetUp",
            pattern: "ExamSetUp/{*url}",
            new { controller = "ExamSetUp", action = "Index" });

            endpoints.MapControllerRoute(
            name: "ParticipantLogin",
            pattern: "ParticipantLogin/{*url}",
            new { controller = "ParticipantLogin", action = "Index" });

            // Every path under examresults, including the bare prefix, goes to the Index action,
            // not to Show.
            endpoints.MapControllerRoute(
                name: "ExamResultsShow",
                pattern: "examresults/{*url}",
                new { controller = "ExamResults", action = "Index" });

            endpoints.MapControllerRoute(
            name: "Register",
            pattern: "register/{*url}",
            new { controller = "Account", action = "Index" });

            // login/participant and every path below it reach Account.LoginParticipant, which
            // renders the same view as login.
            endpoints.MapControllerRoute(
            name: "LoginParticipant",
            pattern: "login/participant/{*url}",
            new { controller = "Account", action = "LoginParticipant" });

            endpoints.MapControllerRoute(
            name: "GetActiveUrl",
            pattern: "api/account/GetActiveUrl");

            // Maps the fixed path api/user to User.GetUserInfo.
            endpoints.MapControllerRoute(
                name: "User",
                pattern: "api/user",
                new { controller = "User", action = "GetUserInfo" });

            // Adds the attribute-routed actions, such as login, splash and home declared on the
            // controllers.
            endpoints.MapControllers();
            return endpoints;
        }
    }
}
