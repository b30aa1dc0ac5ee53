namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Настройки теста
/// </summary>
public class MainTestSettings
{
}
