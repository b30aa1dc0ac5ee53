/*
 * Validates only the number: the series always counts as valid, and the number must be nine
 * characters taken from digits and the listed Cyrillic capitals.
 */
using System.Text.RegularExpressions;

namespace WELSAREX.Web.SelfHosted.DocumentsValidators
{
    /// <summary>
    /// Класс для работы с удостоверением личности военнослужащего Российской Федерации
    /// </summary>
    public class IdentityCardDocumentValidator : DocumentValidatorBase
    {
        public override DocumentValidationState Validate(string documentSeries, string documentNumber)
        {
            var documentValidationState = new DocumentValidationState();
            documentValidationState.SeriesValidated = true;

            var number = new Regex("^(\\d|А|Б|В|Г|Д|Е|Ж|З|И|Й|К|Л){9}$");

            // Uppercasing first lets lowercase letters pass, e.g. "аб1234567" becomes "АБ1234567"
            // and matches; a null number throws on ToUpper.
            if (!number.IsMatch(documentNumber.ToUpper()))
                documentValidationState.NumberValidated = false;
            else
                documentValidationState.NumberValidated = true;

            return documentValidationState;
        }

        public override string NumberTemplate => @"(\p{Lu}|\d){9}";
        public override string SeriesTemplate => string.Empty;
        public override string FixedSeries => string.Empty;
    }
}
