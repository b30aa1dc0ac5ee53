namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Запись журнала от клиента
/// </summary>
public class Log
{
    public string Message { get; set; }
    public int? UserId { get; set; }
}
