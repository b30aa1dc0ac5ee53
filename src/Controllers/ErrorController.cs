/*
 * Renders the Error view at Home/Error, the path the non-development exception handler uses.
 */
using Microsoft.AspNetCore.Mvc;

namespace WELSAREX.Web.SelfHosted.Controllers
{
    public class ErrorController : Controller
    {
        [Route("Home/Error")]
        public ActionResult Index()
        {
            return View("Error");
        }
    }
}
