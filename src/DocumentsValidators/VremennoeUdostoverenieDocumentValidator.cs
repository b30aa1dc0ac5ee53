/*
 * Validates a document with no series: any non-empty series fails, and the number must be one to
 * six digits.
 */
using System.Text.RegularExpressions;

namespace WELSAREX.Web.SelfHosted.DocumentsValidators
{
    /// <summary>
    /// Класс для работы с видом документа "Временное удостоверение личности"
    /// </summary>
    public class VremennoeUdostoverenieDocumentValidator : DocumentValidatorBase
    {
        public override DocumentValidationState Validate(string documentSeries, string documentNumber)
        {
            var documentValidationState = new DocumentValidationState();

            if (string.IsNullOrEmpty(documentSeries))
            {
                documentValidationState.SeriesValidated = true;
            }
            else
            {
                // всегда будет ошибка - т.к. никогда серия быть не может
                documentValidationState.SeriesValidated = false;
            }

            // "42" and "123456" pass, while "1234567" and "" fail; a null number throws inside
            // IsMatch.
            if (!new Regex($"^{NumberTemplate}$").IsMatch(documentNumber))
                documentValidationState.NumberValidated = false;
            else
                documentValidationState.NumberValidated = true;

            return documentValidationState;
        }

        public override string NumberTemplate => @"\d{1,6}";
        public override string SeriesTemplate => string.Empty;
        /// <summary>
        /// An empty fixed series makes SeriesRequired false in the base class.
        /// </summary>
        public override string FixedSeries => string.Empty;
    }
}
