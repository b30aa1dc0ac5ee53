/*
 * Returns the Index view for every path under the ParticipantLogin/{*url} catch-all route.
 */
using Microsoft.AspNetCore.Mvc;

namespace WELSAREX.Web.SelfHosted.Controllers
{
    public class ParticipantLoginController : Controller
    {
        public IActionResult Index()
        {
            return View();
        }
    }
}
