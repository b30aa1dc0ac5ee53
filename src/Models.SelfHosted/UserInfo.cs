namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Данные о текущем участнике, которые хранит кэш
/// </summary>
public class UserInfo
{
    public int? ParticipantId { get; set; }
    public Guid? ParallelId { get; set; }
    public string Login { get; set; }
    public string Surname { get; set; }
    public string Name { get; set; }
    public string SecondName { get; set; }
    public string KimNumber { get; set; }
}
