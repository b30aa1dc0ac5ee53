namespace WELSAREX.Dal.SelfHosted.Models.ExamResults;

/// <summary>
/// Характеристика результата работы
/// </summary>
public class Characteristics
{
}
