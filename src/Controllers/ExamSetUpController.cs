/*
 * Returns the Index view, which the ExamSetUp/{*url} catch-all route targets for every subpath.
 */
using Microsoft.AspNetCore.Mvc;

namespace WELSAREX.Web.SelfHosted.Controllers
{
    public class ExamSetUpController : Controller
    {
        public IActionResult Index()
        {
            return View();
        }
    }
}
