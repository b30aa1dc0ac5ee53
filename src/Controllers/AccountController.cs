/*
 * Serves the anonymous login and splash pages, each rendering its view with no model, under fixed
 * attribute routes.
 */
using Microsoft.AspNetCore.Mvc;

namespace WELSAREX.Web.SelfHosted.Controllers
{
    using Microsoft.AspNetCore.Authorization;

    public class AccountController : Controller
    {
        [Route("login")]
        [AllowAnonymous]
        public ActionResult Index()
        {
            return View();
        }
        [Route("login/participant")]
        [AllowAnonymous]
        public IActionResult  LoginParticipant()
        {
            // Reuses the Index view, so the participant login shows the same page as /login.
            return View("Index");
        }

        [Route("splash")]
        [AllowAnonymous]
        public ActionResult Splash()
        {
            return View();
        }
    }
}
