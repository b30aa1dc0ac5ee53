namespace WELSAREX.Models.SelfHosted.Dto;

/// <summary>
/// Описание теста; длительность в минутах
/// </summary>
public class TestDescription
{
    public string Name { get; set; }
    public string Description { get; set; }
    public int Duration { get; set; }
}
