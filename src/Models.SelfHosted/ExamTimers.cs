namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Таймеры экзаменационной работы: начало экзамена, длительность работы в минутах, остаток в секундах, локальный таймер
/// </summary>
public class ExamTimers
{
    public DateTime? ExamStarted { get; set; }
    public int Duration { get; set; }
    public int? RemainingSeconds { get; set; }
    public int? LocalTimerValue { get; set; }
}
