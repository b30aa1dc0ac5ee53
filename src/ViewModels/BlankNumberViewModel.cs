/*
 * Holds a blank number, an activation code and a complect name as strings.
 */
namespace WELSAREX.Web.SelfHosted.ViewModels
{
    public class BlankNumberViewModel
    {
        public string BlankNumber { get; set; }
        public string ActivationCode { get; set; }
        public string ComplectName { get; set; }
    }
}
