namespace WELSAREX.Models.SelfHosted.Dto;

/// <summary>
/// Текст задания варианта
/// </summary>
public class TaskTextHtml
{
    public int VariantTaskId { get; set; }
    public int Number { get; set; }
    public string Html { get; set; }
}
