namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Статус подготовленного экзамена
/// </summary>
public class koge_PPEExamStatuses
{
    public int Id { get; set; }
    public string Name { get; set; }
}
