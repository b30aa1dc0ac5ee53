/*
 * Plain data holder for one exam point: identifier, optional school, numeric code and name.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Пункт проведения экзамена
/// </summary>
public class koge_PPE
{
    public int Id { get; set; }
    /// <summary>
    /// Nullable, so a point may carry no school.
    /// </summary>
    public int? SchoolID { get; set; }
    public int Code { get; set; }
    public string Name { get; set; }
}
