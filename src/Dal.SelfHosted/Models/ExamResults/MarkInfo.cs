namespace WELSAREX.Dal.SelfHosted.Models.ExamResults;

/// <summary>
/// Наибольший первичный балл варианта; баллы ставят при проверке, не на станции
/// </summary>
public class MarkInfo
{
    public int MaxMark { get; set; }
}
