/*
 * Validates an optional two-digit series and a required seven-digit number against anchored
 * templates.
 */
using System.Text.RegularExpressions;

namespace WELSAREX.Web.SelfHosted.DocumentsValidators
{
    /// <summary>
    /// Класс для работы с загранпаспортом РФ
    /// </summary>
    public class ZagranDocumentValidator : DocumentValidatorBase
    {
        public override DocumentValidationState Validate(string documentSeries, string documentNumber)
        {
            var documentValidationState = new DocumentValidationState();
            
            // A null or empty series passes; otherwise "12" passes and "123" fails.
            if (string.IsNullOrEmpty(documentSeries))
            {
                documentValidationState.SeriesValidated = true;
            }
            else if (!new Regex($"^{SeriesTemplate}$").IsMatch(documentSeries))
            {
                documentValidationState.SeriesValidated = false;
            }
            else
            {
                documentValidationState.SeriesValidated = true;
            }
            
            // The number has no empty check: null throws in IsMatch, and an empty string fails
            // \d{7}.
            if (!new Regex($"^{NumberTemplate}$").IsMatch(documentNumber))
                documentValidationState.NumberValidated = false;
            else
                documentValidationState.NumberValidated = true;
            
            return documentValidationState;
        }

        public override string NumberTemplate => @"\d{7}";
        public override string SeriesTemplate => @"\d{2}";
    }
}
