/*
 * Content of answers.json in the result archive. ResultExtractor walks Answers and packs the file
 * of every entry whose FileId is set, so Answers must not be null.
 */
namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Ответы экзаменационной работы для выгрузки
/// </summary>
public class ExamAnswers
{
    public int ExamWorkId { get; set; }
    public string KimNumber { get; set; }
    public string CheckSum { get; set; }
    public List<ExamAnswer> Answers { get; set; }
}

public class ExamAnswer
{
    public int Number { get; set; }
    public int VariantTaskId { get; set; }
    public string Answer { get; set; }
    public int? FileId { get; set; }
}
