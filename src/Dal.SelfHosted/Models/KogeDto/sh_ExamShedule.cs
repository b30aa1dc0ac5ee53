namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Строка расписания экзаменов
/// </summary>
public class sh_ExamShedule
{
    public int Id { get; set; }
    public DateTime Date { get; set; }
    public int ExamDayPeriodId { get; set; }
}
