namespace WELSAREX.Models.SelfHosted.SystemFunctions;

/// <summary>
/// Контрольная сумма работы
/// </summary>
public class CheckSum
{
    public int ExamWorkId { get; set; }
    public string Value { get; set; }
}
