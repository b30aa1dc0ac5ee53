namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Данные о текущем участнике, которые хранит кэш
/// </summary>
public class UserInfo
{
    public int? ParticipantId { get; set; }
    public Guid? ParallelId { get; set; }
}
