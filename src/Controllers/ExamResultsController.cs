/*
 * Serves the exam result views and receives a results repository through constructor injection.
 */
using Microsoft.AspNetCore.Mvc;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

namespace WELSAREX.Web.SelfHosted.Controllers
{
    public class ExamResultsController: Controller
    {
        private readonly IExamResultsRepository _examResultsRepository;

        public ExamResultsController(IExamResultsRepository examResultsRepository)
        {
            _examResultsRepository = examResultsRepository;
        }

        public IActionResult Show()
        {
            // Copies the raw id route value into ViewBag.ResultId; it is null when the matched
            // route has no id segment.
            ViewBag.ResultId = this.RouteData.Values["id"];
            return View();
        }

        public IActionResult Index()
        {
            return View();
        }
    }
}
