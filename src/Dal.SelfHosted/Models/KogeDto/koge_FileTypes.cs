namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Вид файла
/// </summary>
public class koge_FileTypes
{
    public int Id { get; set; }
    public string Name { get; set; }
}
