namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Документ КИМ
/// </summary>
public class kim_DocumentList
{
    public int Id { get; set; }
    public string Name { get; set; }
}
