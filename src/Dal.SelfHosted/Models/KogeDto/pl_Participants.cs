namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Участник; Id совпадает с Id его pl_UserInfo
/// </summary>
public class pl_Participants
{
    public int Id { get; set; }
    public int OOId { get; set; }
    public int ClassId { get; set; }
    public bool IsOvz { get; set; }
}
