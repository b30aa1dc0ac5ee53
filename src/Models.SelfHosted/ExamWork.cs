/*
 * A participant's work with its variant, answers, warning codes and test settings. Answers and
 * Warnings start as empty lists, so a new object can be enumerated at once, while VariantId starts
 * null.
 */
namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Экзаменационная работа участника с ответами
/// </summary>
public class ExamWork
{
    public int Id { get; set; }
    public int Status { get; set; }
    public int? VariantId { get; set; }
    public List<ExamWorkAnswer> Answers { get; set; } = new List<ExamWorkAnswer>();
    public List<int> Warnings { get; set; } = new List<int>();
    public MainTestSettings TestSettings { get; set; }
}

/// <summary>
/// Ответ на задание варианта
/// </summary>
public class ExamWorkAnswer
{
    public int Id { get; set; }
    public int VariantTaskId { get; set; }
    public int Number { get; set; }
    public int TaskTypeCode { get; set; }
    public bool IsVoice { get; set; }
    public string Answer { get; set; }
}
