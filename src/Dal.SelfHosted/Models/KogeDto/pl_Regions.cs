/*
 * Row of pl_Regions: an identifier and a name.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Регион
/// </summary>
public class pl_Regions
{
    public int Id { get; set; }
    public string Name { get; set; }
}
