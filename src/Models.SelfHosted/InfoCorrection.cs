/*
 * Corrected name and document fields for the participant of one prepared exam, keyed by
 * PreparedExamId.
 */
namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Корректировка данных участника подготовленного экзамена
/// </summary>
public class InfoCorrection
{
    public int PreparedExamId { get; set; }
    public string Surname { get; set; }
    public string Name { get; set; }
    public string SecondName { get; set; }
    public string DocumentSeries { get; set; }
    public string DocumentNumber { get; set; }
}
