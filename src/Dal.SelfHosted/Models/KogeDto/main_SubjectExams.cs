/*
 * Row of main_SubjectExams; GetActiveExamInfo joins it by Code to take the subject name.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Экзамен по предмету
/// </summary>
public class main_SubjectExams
{
    public int Id { get; set; }
    public int Code { get; set; }
    public string Name { get; set; }
    public int? GroupId { get; set; }
    public int? SubjectId { get; set; }
}
