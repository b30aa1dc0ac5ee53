/*
 * Validates a two-character Cyrillic series with code checks instead of a regex, plus a
 * seven-digit number.
 */
using System.Text.RegularExpressions;

namespace WELSAREX.Web.SelfHosted.DocumentsValidators
{
    /// <summary>
    /// Класс для работы с удостоверением личности военнослужащего Российской Федерации
    /// </summary>
    public class VoennikDocumentValidator : DocumentValidatorBase
    {
        public override DocumentValidationState Validate(string documentSeries, string documentNumber)
        {
            var documentValidationState = new DocumentValidationState();

            if (string.IsNullOrEmpty(documentSeries))
            {
                documentValidationState.SeriesValidated = true;
            }
            else if (!documentSeries.IsCyrillic() || documentSeries.Length != 2 || documentSeries.Contains("."))
            {
                documentValidationState.SeriesValidated = false;
            }
            else
            {
                documentValidationState.SeriesValidated = true;
            }

            // A null number throws in IsMatch; e.g. "1234567" passes and "123456" fails.
            if (!new Regex($"^{NumberTemplate}$").IsMatch(documentNumber))
                documentValidationState.NumberValidated = false;
            else
                documentValidationState.NumberValidated = true;

            return documentValidationState;
        }

        public override string NumberTemplate => @"\d{7}";
        public override string SeriesTemplate => @"\w{2}";
    }
}
