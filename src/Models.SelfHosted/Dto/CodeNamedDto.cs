namespace WELSAREX.Models.SelfHosted.Dto;

/// <summary>
/// Код и название
/// </summary>
public class CodeNamedDto<T>
{
    public T Code { get; set; }
    public string Name { get; set; }
}
