/*
 * Row of kimc_Parallels; Uid is read and written as text through GuidTypeHandler.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Параллель
/// </summary>
public class kimc_Parallels
{
    public int Id { get; set; }
    public int Code { get; set; }
    public string Name { get; set; }
    public Guid Uid { get; set; }
}
