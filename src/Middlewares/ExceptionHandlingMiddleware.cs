/*
 * Catches exceptions thrown further down the ASP.NET Core pipeline and, while the response has not
 * started, replaces the response with a JSON error body and status 500, logging through NLog.
 * Invoke wraps the next delegate, and HandleExceptionAsync picks the status and message, except
 * for one request path that is answered with an empty 200 instead.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using NLog;

namespace WELSAREX.Web.SelfHosted.Middlewares
{
    public class ExceptionHandlingMiddleware
    {
        private readonly RequestDelegate _next;
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// With a limit of 1 the loop body runs once: success ends it, and a caught exception
        /// raises retryCount to 1, so the next delegate is never invoked a second time.
        /// </summary>
        private const int MaxRetries = 1;

        public ExceptionHandlingMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            int retryCount = 0;
            bool successful = false;

            while (retryCount < MaxRetries && !successful)
            {
                try
                {
                    await _next(context);
                    successful = true;
                }
                catch (Exception ex) when (!context.Response.HasStarted)
                {
                    retryCount++;
                    
                    // Only a Kestrel BadHttpRequestException whose message contains this text gets
                    // the extra warning log and the fixed message; every other exception falls
                    // back to the default message chosen in HandleExceptionAsync.
                    if (ex is Microsoft.AspNetCore.Server.Kestrel.Core.BadHttpRequestException badRequestException &&
                        badRequestException.Message.Contains("Unexpected end of request content."))
                    {
                        _logger.Warn(ex, ".NET internal issue: " +
                                 badRequestException.Message + " StackTrace: " + badRequestException.StackTrace);
            
                        var message = ".NET internal issue";
                        await HandleExceptionAsync(context, ex, message, HttpStatusCode.InternalServerError);
                    }
                    else
                    {
                        await HandleExceptionAsync(context, ex, null, HttpStatusCode.InternalServerError);
                    }
                }
            }
        }

        private static Task HandleExceptionAsync(HttpContext context, Exception exception, string customMessage,
            HttpStatusCode statusCode)
        {
            context.Response.ContentType = "application/json";
            
            // Requests under this path get status 200 with an empty body whatever went wrong,
            // after an error log; the status and message arguments are not used for them.
            if (context.Request.Path.StartsWithSegments("/api/exam/test/createexamdurationrecord"))
            {
                _logger.Error(exception, "Internal server error. CreateExamDurationRecord. Exception: " + exception.Message);
                context.Response.StatusCode = (int)HttpStatusCode.OK;
                return context.Response.WriteAsync(string.Empty);
            }
            
            context.Response.StatusCode = (int)statusCode;

            // Without a custom message, the Microsoft.AspNetCore.Http BadHttpRequestException type
            // gets the request-format text and everything else gets the generic text; the body is
            // then serialized as an object with a single message property.
            string message = customMessage ?? (exception is Microsoft.AspNetCore.Http.BadHttpRequestException
                ? "Invalid request format or parameters."
                : "Internal server error.");

            var result = new
            {
                message
            };

            var jsonResult = JsonConvert.SerializeObject(result);

            _logger.Error(exception, message + " Exception: " + exception.Message);

            return context.Response.WriteAsync(jsonResult);
        }
    }
}
