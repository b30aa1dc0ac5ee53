/*
 * Error page model; ShowRequestId is true only when RequestId is neither null nor empty.
 */
namespace WELSAREX.Web.SelfHosted.Models
{
    public class ErrorViewModel
    {
        public string RequestId { get; set; }

        public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
    }
}
