namespace WELSAREX.Models.SelfHosted.SystemFunctions;

/// <summary>
/// Контрольная сумма работы
/// </summary>
public class CheckSum
{
}
