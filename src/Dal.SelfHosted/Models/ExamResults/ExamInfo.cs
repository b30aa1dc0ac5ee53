using WELSAREX.Models.SelfHosted.Dto;

namespace WELSAREX.Dal.SelfHosted.Models.ExamResults;

/// <summary>
/// Сведения об экзаменационной работе для страницы результатов
/// </summary>
public class ExamInfo
{
    public int PreparedExamId { get; set; }
    public int? SubjectTestId { get; set; }
    public string ExamName { get; set; }
    public string Date { get; set; }
    public UserFullName ParticipantFio { get; set; }
    public bool FirstPartFinished { get; set; }
}
