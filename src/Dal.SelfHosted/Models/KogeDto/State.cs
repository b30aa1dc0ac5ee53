namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Состояние автомата состояний
/// </summary>
public class State
{
    public int Id { get; set; }
    public int MachineId { get; set; }
    public string Name { get; set; }
}
