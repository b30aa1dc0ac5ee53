/*
 * Row of pl_StationWorkers linking a person's UserInfo row and a position, with an optional
 * organisation.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Работник ППЭ
/// </summary>
public class pl_StationWorkers
{
    public int Id { get; set; }
    public int? OOId { get; set; }
    public int PositionId { get; set; }
    public int UserInfoId { get; set; }
}
