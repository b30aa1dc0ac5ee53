/*
 * Row of pl_MSU, tied to a region by RegionId.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Муниципалитет
/// </summary>
public class pl_MSU
{
    public int Id { get; set; }
    public int RegionId { get; set; }
    public string Name { get; set; }
}
