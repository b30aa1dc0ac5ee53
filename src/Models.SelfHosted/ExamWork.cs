namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Экзаменационная работа участника с ответами
/// </summary>
public class ExamWork
{
    public int Id { get; set; }
    public int Status { get; set; }
    public List<ExamWorkAnswer> Answers { get; set; } = new List<ExamWorkAnswer>();
    public List<int> Warnings { get; set; } = new List<int>();
    public MainTestSettings TestSettings { get; set; }
}

/// <summary>
/// Ответ (задание) экзаменационной работы
/// </summary>
public class ExamWorkAnswer
{
    public int Id { get; set; }
    public bool IsVoice { get; set; }
}
