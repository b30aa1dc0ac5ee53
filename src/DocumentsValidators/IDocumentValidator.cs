/*
 * Declares a validator contract: a series-and-number check returning DocumentValidationState, plus
 * the templates, series requirement and fixed series it exposes.
 */
namespace WELSAREX.Web.SelfHosted.DocumentsValidators
{
    /// <summary>
    /// Валидатор документов
    /// </summary>
    public interface IDocumentValidator
    {
        DocumentValidationState Validate(string documentSeries, string documentNumber);
        string NumberTemplate { get; }
        string SeriesTemplate { get; }
        bool SeriesRequired { get; }
        string FixedSeries { get; }
    }
}
