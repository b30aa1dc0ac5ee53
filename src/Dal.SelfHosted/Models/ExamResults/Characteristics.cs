namespace WELSAREX.Dal.SelfHosted.Models.ExamResults;

/// <summary>
/// Число заданий и ответов по типу задания
/// </summary>
public class Characteristics
{
    public int TaskTypeCode { get; set; }
    public int TasksCount { get; set; }
    public int AnsweredCount { get; set; }
}
