namespace WELSAREX.Models.SelfHosted.SystemFunctions;

/// <summary>
/// Справочная информация по картам
/// </summary>
public class MapsSettings
{
}
