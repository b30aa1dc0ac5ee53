/*
 * Sends signed-in users in known roles to their own area, and otherwise renders the home page with
 * a login-bar model. Index checks roles in a fixed order and redirects on the first match. Only
 * when no role matches does it build the model, which looks up the user's details through the
 * injected user-info repository.
 */
using Microsoft.AspNetCore.Mvc;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Web.SelfHosted.ViewModels;

namespace WELSAREX.Web.SelfHosted.Controllers
{
    public class HomeController : Controller
    {
        private readonly IUserInfoRepository _userInfoRepository;

        public HomeController(IUserInfoRepository userInfoRepository)
        {
            _userInfoRepository = userInfoRepository;
        }
        
        [Route("home")]
        public IActionResult Index()
        {
            // Order matters: a user in several roles goes to the first match, e.g. selvotor plus
            // coordinator redirects to /selvotor/participantTest.
            if(this.User.IsInRole("selvotor"))
                return Redirect("/selvotor/participantTest");
            
            if (this.User.IsInRole("coordinator"))
                return Redirect("/coordinator/students");

            if(this.User.IsInRole("organizator"))
                return Redirect("/organizator");

            if(this.User.IsInRole("ugnik"))
                return Redirect("/ugnik");

            var viewModel = new HomeViewModel
            {
                LoginPartial = BuildLoginPartialViewModel(false)
            };

            return View(viewModel);
        }

        private LoginPartialViewModel BuildLoginPartialViewModel(bool isNameShown)
        {
            var viewModel = new LoginPartialViewModel
            {
                IsNameShown = isNameShown
            };

            // Anonymous users get a model with only IsNameShown set, and the repository is not
            // queried.
            if (!User.Identity.IsAuthenticated)
                return viewModel;

            viewModel.ProfileUrl = User.IsInRole("experts") ? "/profile/expert" : "/profile";
            viewModel.EnabledNotification = User.IsInRole("participants") || User.IsInRole("experts") || User.IsInRole("guests");

            var userInfoModel = _userInfoRepository.GetUserInfo(User.Identity.Name);

            // A missing user record gives empty organization and name strings and a null UserId
            // instead of an exception.
            viewModel.UserOrganization = userInfoModel?.OrganizationName ?? "";
            viewModel.UserFio = userInfoModel?.ShortFio ?? "";
            viewModel.UserId = userInfoModel?.Id;

            return viewModel;
        }
    }
}
