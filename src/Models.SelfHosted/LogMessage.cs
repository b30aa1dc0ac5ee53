using WELSAREX.Models.SelfHosted.Enums;

namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Сообщение для журнала сервера
/// </summary>
public class LogMessage
{
    public string Identifier { get; set; }
    public string Message { get; set; }
    public LogMessageType Type { get; set; }
}
