/*
 * A named, described map whose whole content is held as one string in Data.
 */
namespace WELSAREX.Models.SelfHosted.SystemFunctions;

/// <summary>
/// Карта
/// </summary>
public class MapEntity
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string Data { get; set; }
}
