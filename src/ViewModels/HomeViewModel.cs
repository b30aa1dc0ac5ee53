/*
 * Home page data; LoginPartial is created up front, so it is never null unless reassigned.
 */
using System.Collections.Generic;

namespace WELSAREX.Web.SelfHosted.ViewModels
{
    public class HomeViewModel
    {
        public LoginPartialViewModel LoginPartial { get; set; } = new LoginPartialViewModel();
        public bool IsAfterMrkoRegister { get; set; }
        public IEnumerable<TestViewModel> Tests { get; set; }
    }
}
