namespace WELSAREX.Dal.SelfHosted.Models.ExamResults;

/// <summary>
/// Оценка работы
/// </summary>
public class MarkInfo
{
}
