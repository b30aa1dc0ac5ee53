namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Ответ участника на задание работы
/// </summary>
public class ParticipantAnswer
{
    public int AnswerId { get; set; }
    public string HtmlText { get; set; }
    public AnswerContent Answers { get; set; }
}

/// <summary>
/// Ответ, разобранный по типу задания
/// </summary>
public class AnswerContent
{
    public TaskType TaskType { get; set; }
}

public class TaskType
{
    public int Code { get; set; }
}
