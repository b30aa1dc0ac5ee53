using WELSAREX.Models.SelfHosted.Dto;

namespace WELSAREX.Dal.SelfHosted.Models.ExamResults;

/// <summary>
/// Сведения об экзаменационной работе для страницы результатов
/// </summary>
public class ExamInfo
{
    public int Id { get; set; }
    public int Status { get; set; }
    public int PreparedExamId { get; set; }
    public int? SubjectTestId { get; set; }
    public string KimNumber { get; set; }
    public string ExamName { get; set; }
    public string Date { get; set; }
    public UserFullName ParticipantFio { get; set; }
    public bool FirstPartFinished { get; set; }

    /// <summary>
    /// Удалён с экзамена: 1 — за нарушение, 2 — по уважительной причине
    /// </summary>
    public int? RemovedFromExam { get; set; }
}
