namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Вид документа
/// </summary>
public class koge_DocumentTypes
{
    public int Id { get; set; }
    public string Name { get; set; }
}
