namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Вид связи файла
/// </summary>
public class kimc_FileLinkTypes
{
    public int Id { get; set; }
    public string Name { get; set; }
}
