namespace WELSAREX.Models.SelfHosted.Dto;

/// <summary>
/// Идентификатор и название
/// </summary>
public class NamedDto
{
    public int Id { get; set; }
    public string Name { get; set; }
}
