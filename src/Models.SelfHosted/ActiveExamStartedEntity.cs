namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Начало и длительность (в минутах) идущего экзамена
/// </summary>
public class ActiveExamStartedEntity
{
    public DateTime ExamStarted { get; set; }
    public int Duration { get; set; }
}
