namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Ответ участника на задание работы
/// </summary>
public class MyClass
{
    public int AnswerId { get; set; }
    public string HtmlText { get; set; }
    public Answers1 Answers { get; set; }
}

/// <summary>
/// Ответ, разобранный по типу задания
/// </summary>
public class Answers1
{
    public TaskType TaskType { get; set; }
}

public class TaskType
{
    public int Code { get; set; }
}
