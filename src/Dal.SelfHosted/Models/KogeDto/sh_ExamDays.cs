namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// День экзамена
/// </summary>
public class sh_ExamDays
{
    public int Id { get; set; }
    public int SubjectTestId { get; set; }
}
