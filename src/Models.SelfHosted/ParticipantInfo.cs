namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Участник на посадочном месте активного подготовленного экзамена
/// </summary>
public class ParticipantInfo
{
    public int ParticipantId { get; set; }
    public int ParticipantTestId { get; set; }
    public int ParallelId { get; set; }
    public string Login { get; set; }
    public bool? IsOvz { get; set; }
    public DateTime? ExamStarted { get; set; }
}
