namespace WELSAREX.Models.SelfHosted.Enums;

/// <summary>
/// Уровень сообщения журнала
/// </summary>
public enum LogMessageType
{
    Info = 0,
    Warning = 1,
    Error = 2
}
