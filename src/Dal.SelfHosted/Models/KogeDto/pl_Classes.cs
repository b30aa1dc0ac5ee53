/*
 * Row of pl_Classes; repository queries read ParallelId from it to check a participant's parallel.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Класс
/// </summary>
public class pl_Classes
{
    public int Id { get; set; }
    public int? OOBuildingId { get; set; }
    public int OOId { get; set; }
    public int ParallelId { get; set; }
    public string Name { get; set; }
}
