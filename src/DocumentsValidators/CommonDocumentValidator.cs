/*
 * Validates a document's series and number with loose anchored patterns and reports each result in
 * its own flag.
 */
using System.Text.RegularExpressions;

namespace WELSAREX.Web.SelfHosted.DocumentsValidators
{
    /// <summary>
    /// Класс для работы с видом документа "Иной документ"
    /// </summary>
    public class CommonDocumentValidator : DocumentValidatorBase
    {
        public override DocumentValidationState Validate(string documentSeries, string documentNumber)
        {
            var documentValidationState = new DocumentValidationState();

            // A null or empty series is accepted; a non-empty one must be 0 to 9 word characters
            // or hyphens, e.g. "AB-12".
            if (string.IsNullOrEmpty(documentSeries))
            {
                documentValidationState.SeriesValidated = true;
            }
            else
            {
                if (!new Regex($"^{SeriesTemplate}$").IsMatch(documentSeries))
                    documentValidationState.SeriesValidated = false;
                else
                    documentValidationState.SeriesValidated = true;
            }

            // A null number makes IsMatch throw, and an empty one fails because at least one
            // character is required.
            if (!new Regex($"^{NumberTemplate}$").IsMatch(documentNumber))
                documentValidationState.NumberValidated = false;
            else
                documentValidationState.NumberValidated = true;

            return documentValidationState;
        }

        /// <summary>
        /// 1 to 12 word characters or hyphens, e.g. "12-345"; a 13-character value fails.
        /// </summary>
        public override string NumberTemplate => @"(\w|-){1,12}";
        public override string SeriesTemplate => @"(\w|-){0,9}";
    }
}
