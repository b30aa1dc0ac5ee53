/*
 * Login partial data: strings default to empty, ProfileUrl defaults to /profile, and UserId is
 * nullable.
 */
using WELSAREX.Dal.SelfHosted.Models;

namespace WELSAREX.Web.SelfHosted.ViewModels
{
    public class LoginPartialViewModel
    {
        public bool IsNameShown { get; set; }
        public string UserOrganization { get; set; } = "";
        public string UserFio { get; set; } = "";
        public int? UserId { get; set; }
        public bool EnabledNotification { get; set; }
        public string ProfileUrl { get; set; } = "/profile";
    }
}
