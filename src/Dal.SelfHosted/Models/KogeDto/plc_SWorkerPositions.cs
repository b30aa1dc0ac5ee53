namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Должность работника ППЭ
/// </summary>
public class plc_SWorkerPositions
{
    public int Id { get; set; }
    public string Name { get; set; }
}
