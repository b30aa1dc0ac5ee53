namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Период дня экзамена
/// </summary>
public class sh_ExamDayPeriods
{
    public int Id { get; set; }
    public int ExamDayId { get; set; }
}
