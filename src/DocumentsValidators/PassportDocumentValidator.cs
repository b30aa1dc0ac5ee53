/*
 * Requires both fields: the series must be exactly four digits and the number exactly six, and
 * null or empty fails either one.
 */
using System.Text.RegularExpressions;

namespace WELSAREX.Web.SelfHosted.DocumentsValidators
{
    /// <summary>
    /// Класс для работы с паспортом РФ
    /// </summary>
    public class PassportDocumentValidator : DocumentValidatorBase
    {
        public override DocumentValidationState Validate(string documentSeries, string documentNumber)
        {
            var documentValidationState = new DocumentValidationState();

            // An empty series fails here, which agrees with SeriesRequired being true because
            // FixedSeries stays null.
            if (string.IsNullOrEmpty(documentSeries))
            {
                documentValidationState.SeriesValidated = false;
            }
            else if (!new Regex($"^{SeriesTemplate}$").IsMatch(documentSeries))
            {
                documentValidationState.SeriesValidated = false;
            }
            else
            {
                documentValidationState.SeriesValidated = true;
            }

            // The explicit empty check keeps null away from IsMatch, so a null number yields false
            // instead of an exception; e.g. "123456" passes and "12345" fails.
            if (string.IsNullOrEmpty(documentNumber))
                documentValidationState.NumberValidated = false;
            else if (!new Regex($"^{NumberTemplate}$").IsMatch(documentNumber))
                documentValidationState.NumberValidated = false;
            else
                documentValidationState.NumberValidated = true;


            return documentValidationState;
        }

        public override string NumberTemplate => @"\d{6}";
        public override string SeriesTemplate => @"\d{4}";
    }
}
