namespace WELSAREX.Models.SelfHosted.SystemFunctions;

/// <summary>
/// Карта
/// </summary>
public class MapEntity
{
    public int Id { get; set; }
}
