/*
 * Validates a series that is either empty or the fixed value УВ in any letter case, plus a
 * seven-digit number.
 */
using System.Text.RegularExpressions;

namespace WELSAREX.Web.SelfHosted.DocumentsValidators
{
    /// <summary>
    /// Класс для работы с видом документа "Удостоверение вынужденного переселенца"
    /// </summary>
    public class VremennoeUbezhisheDocumentValidator : DocumentValidatorBase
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
                // ToUpper lets "ув" and "Ув" match, while any other non-empty text fails.
                if (documentSeries.ToUpper() != "УВ")
                    documentValidationState.SeriesValidated = false;
                else
                    documentValidationState.SeriesValidated = true;
            }

            // A null number throws in IsMatch; e.g. "1234567" passes and "12345678" fails.
            if (!new Regex($"^{NumberTemplate}$").IsMatch(documentNumber))
                documentValidationState.NumberValidated = false;
            else
                documentValidationState.NumberValidated = true;

            return documentValidationState;
        }

        public override string NumberTemplate => @"\d{7}";
        public override string SeriesTemplate => @"\w{2}";
        /// <summary>
        /// Because FixedSeries is non-null, the base class reports SeriesRequired as false.
        /// </summary>
        public override string FixedSeries => @"УВ";
    }
}
