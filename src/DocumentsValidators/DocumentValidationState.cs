/*
 * Holds the outcome of one Validate call, with one flag for the series and one for the number.
 */
namespace WELSAREX.Web.SelfHosted.DocumentsValidators
{
    public class DocumentValidationState
    {
        public bool SeriesValidated { get; set; }
        public bool NumberValidated { get; set; }
    }
}
