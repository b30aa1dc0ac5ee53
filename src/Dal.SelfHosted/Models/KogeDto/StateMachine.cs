namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Автомат состояний
/// </summary>
public class StateMachine
{
    public int Id { get; set; }
    public string Name { get; set; }
}
