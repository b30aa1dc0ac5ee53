namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Ответы экзаменационной работы для выгрузки
/// </summary>
public class ExamAnswers
{
}
