/*
 * Row of koge_PPEExams. PpeExamGuid travels as text through GuidTypeHandler, and ActivationCodeID
 * may be null.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Подготовленный экзамен ППЭ
/// </summary>
public class koge_PPEExams
{
    public int Id { get; set; }
    public int PPEID { get; set; }
    public int ExamSheduleID { get; set; }
    public int? ActivationCodeID { get; set; }
    public Guid PpeExamGuid { get; set; }
    public DateTime CreatedDate { get; set; }
}
