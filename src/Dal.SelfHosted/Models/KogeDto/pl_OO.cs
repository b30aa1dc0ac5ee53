/*
 * Row of pl_OO, tied to a municipality row by MsuId.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Образовательная организация
/// </summary>
public class pl_OO
{
    public int Id { get; set; }
    public int MsuId { get; set; }
    public string Name { get; set; }
}
