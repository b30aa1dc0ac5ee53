/*
 * Validates a document's series and number separately, wrapping each template in ^...$ so that the
 * whole string must match.
 */
using System.Text.RegularExpressions;

namespace WELSAREX.Web.SelfHosted.DocumentsValidators
{
    /// <summary>
    /// Класс для работы со свидетельством о беженце
    /// </summary>
    public class BezhenecDocumentValidator : DocumentValidatorBase
    {
        public override DocumentValidationState Validate(string documentSeries, string documentNumber)
        {
            var documentValidationState = new DocumentValidationState();

            // A null or empty series counts as valid, so the series is optional for this type.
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

            // The number has no empty check: null passed to IsMatch throws, and an empty string
            // fails the six-digit pattern.
            if (!new Regex($"^{NumberTemplate}$").IsMatch(documentNumber))
                documentValidationState.NumberValidated = false;
            else
                documentValidationState.NumberValidated = true;

            return documentValidationState;
        }

        public override string NumberTemplate => @"\d{6}";
        /// <summary>
        /// Two characters, each a word character or a digit. \w already covers digits, letters of
        /// any alphabet and underscore, so "Ab", "12" and "_Я" all pass.
        /// </summary>
        public override string SeriesTemplate => @"(\w|\d){2}";
    }
}
