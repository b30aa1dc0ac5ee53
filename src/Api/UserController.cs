/*
 * Serves two GET endpoints that read per-session data from the injected IMemoryCacheService and do
 * not write to it. The user endpoint returns the cached user object unchanged. The session-time
 * endpoint turns the cached timestamp into a string, using the status code to separate a failed
 * lookup from a successful one.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using WELSAREX.Models.SelfHosted;
using WELSAREX.Web.SelfHosted.Helpers.CacheService;

namespace WELSAREX.Web.SelfHosted.Api
{
    public class UserController : Controller
    {
        private readonly IMemoryCacheService _memoryCacheService;

        public UserController(IMemoryCacheService memoryCacheService)
        {
            _memoryCacheService = memoryCacheService;
        }

        [Route("api/user")]
        [HttpGet]
        public object GetUserInfo()
        {
            // No null check: whatever the cache returns, including null, goes straight to MVC
            // output.
            var userInfo = _memoryCacheService.GetUserInfo(); 

            return userInfo;
        }

        [Route("api/user/sessionTime")]
        [HttpGet]
        public string sessionTime()
        {
            string result;

            try
            {
                var sessionTime = _memoryCacheService.GetSessionTime();
                // A missing session time is not an error: the response is still 200 with an empty
                // body, so callers must check the text, not the status.
                if (sessionTime != null)
                {
                    Response.StatusCode = StatusCodes.Status200OK;
                    result = sessionTime.Value.ToString("yyyy-MM-ddTHH:mm:sss");
                }
                else
                {
                    Response.StatusCode = StatusCodes.Status200OK;
                    result = string.Empty;
                }
            }
            catch (Exception e)
            {
                // Any exception from the cache lookup becomes a 400 whose body is the exception
                // message.
                Response.StatusCode = StatusCodes.Status400BadRequest;
                result = e.Message;
            }

            return result;
        }
    }
}
