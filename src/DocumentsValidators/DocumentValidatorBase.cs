/*
 * Defines the contract each document validator fills: a Validate method returning per-field
 * results, plus the regex templates for number and series.
 */
namespace WELSAREX.Web.SelfHosted.DocumentsValidators
{
    /// <summary>
    /// Базовый класс для валидаторов документов
    /// </summary>
    public abstract class DocumentValidatorBase : IDocumentValidator
    {
        /// <summary>
        /// User-facing text describing the allowed series characters, readable by derived classes.
        /// </summary>
        protected const string DocumentSeriesErrorMessage =
            "Серия документа может содержать:\n- Буквы латинского, заглавные либо строчные с кодами ASCII 65-90 либо 97-122;\n- Буквы кириллического, заглавные либо строчные, соответствующие при печати буквам русского языка: «А», «В», «Е», «К», «М», «Н», «О», «Р», «С», «Т», «У», «Х», «а», «в» — «е», «к», «м», «н», «о», «р», «с», «т», «у», «х»;\n- Цифры десятичной системы, латинские заглавные и строчные буквы, соответствующие при печати буквам русского языка: «I», «V», «X», «L», «C», «D», «M» и знак «-» (дефис).";

        public abstract DocumentValidationState Validate(string documentSeries, string documentNumber);
        public abstract string NumberTemplate { get; }
        public abstract string SeriesTemplate { get; }
        /// <summary>
        /// The series is required unless a subclass supplies a fixed series. A subclass that fixes
        /// it to an empty string, as IdentityCardDocumentValidator does, also makes this false.
        /// </summary>
        public virtual bool SeriesRequired => FixedSeries == null;
        public virtual string FixedSeries => null;
    }
}
