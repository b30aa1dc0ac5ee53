namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Спецификация (XML из архива спецификации)
/// </summary>
public class SpecificationModel
{
    public object[] Items { get; set; }
}

/// <summary>
/// Файл задания; содержимое лежит в архиве как files/{Id}
/// </summary>
public class SpecificationModelKim_Files
{
    public int Id { get; set; }
    public byte[] Data { get; set; }
}
