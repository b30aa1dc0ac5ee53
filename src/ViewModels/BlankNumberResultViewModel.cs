/*
 * Carries two error flags, one for the activation code and one for the blank number, plus a
 * message.
 */
namespace WELSAREX.Web.SelfHosted.ViewModels
{
    public class BlankNumberResultViewModel
    {
        public bool ActivationCodeError { get; set; }
        public bool BlankNumberError { get; set; }
        public string ErrorMessage { get; set; }
    }
}
