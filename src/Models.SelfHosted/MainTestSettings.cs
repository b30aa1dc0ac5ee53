namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Настройки теста по предмету из спецификации; время в минутах
/// </summary>
public class MainTestSettings
{
    public int SubjectCode { get; set; }
    public int Duration { get; set; }
    public int AudioDuration { get; set; }
    public bool UsesKeyboard { get; set; }
}
