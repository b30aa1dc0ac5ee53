/*
 * Returns the Index and Test views without a model; Test is reached through the exam/test/{*url}
 * route.
 */
using Microsoft.AspNetCore.Mvc;

namespace WELSAREX.Web.SelfHosted.Controllers
{
    public class ExamController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
        
        public ActionResult Test()
        {
            return View();
        }
    }
}
