namespace WELSAREX.Dal.SelfHosted.Models.ExamResults;

/// <summary>
/// Число заданий по состоянию ответа
/// </summary>
public class CountByStatus
{
    public int Success { get; set; }
    public int Wrong { get; set; }
    public int Partly { get; set; }
    public int NoAnswer { get; set; }
}
