/*
 * Carries only a ReturnUrl string for the external login list view.
 */
namespace WELSAREX.Web.SelfHosted.Models
{
    public class ExternalLoginListViewModel
    {
        public string ReturnUrl { get; set; }
    }
}
