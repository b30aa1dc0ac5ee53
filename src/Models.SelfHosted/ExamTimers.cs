namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Данные таймеров экзаменационной работы
/// </summary>
public class ExamTimers
{
}
