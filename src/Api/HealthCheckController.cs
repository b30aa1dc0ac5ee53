/*
 * Answers an anonymous GET on api/healthcheck with a JSON object whose result field is ok, so
 * callers can confirm the host responds.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace WELSAREX.Web.SelfHosted.Api;

[Route("api/healthcheck")]
public class HealthCheckController : Controller
{
    public HealthCheckController() { }

    /// <summary>
    /// Статус системы
    /// </summary>
    [AllowAnonymous]
    [HttpGet]
    public IActionResult Get()
    {
        return Ok(new
        {
            result = "ok"
        });
    }
}
