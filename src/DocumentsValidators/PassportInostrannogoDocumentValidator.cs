/*
 * Validates a pair in which both fields are optional: an empty series or number counts as valid,
 * and non-empty values must match the anchored templates.
 */
using System.Text.RegularExpressions;

namespace WELSAREX.Web.SelfHosted.DocumentsValidators
{
    /// <summary>
    /// Класс для работы с паспортом иностранного государства
    /// </summary>
    public class PassportInostrannogoDocumentValidator : DocumentValidatorBase
    {
        public override DocumentValidationState Validate(string documentSeries, string documentNumber)
        {
            var documentValidationState = new DocumentValidationState();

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

            if (string.IsNullOrEmpty(documentNumber))
            {
                // An empty number is accepted here; every other validator in this folder rejects
                // an empty number.
                documentValidationState.NumberValidated = true;
            }
            else if (!new Regex($"^{NumberTemplate}$").IsMatch(documentNumber))
            {
                documentValidationState.NumberValidated = false;
            }
            else
            {
                documentValidationState.NumberValidated = true;
            }

            return documentValidationState;
        }

        /// <summary>
        /// Latin letters, digits and the hyphen only, 1 to 12 characters long, e.g. "AB-123456".
        /// </summary>
        public override string NumberTemplate => @"([a-z]|[A-Z]|\d|-){1,12}";
        /// <summary>
        /// The series also allows Cyrillic а-я and А-Я; ё and Ё fall outside those ranges and fail.
        /// </summary>
        public override string SeriesTemplate => @"([a-z]|[A-Z]|[а-я]|[А-Я]|\d|-){0,9}";
    }
}
