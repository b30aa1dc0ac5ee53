namespace WELSAREX.Dal.SelfHosted.Models;

/// <summary>
/// Шаблон КИМ вместе с родительскими шаблонами
/// </summary>
public class HtmlTemplateDto
{
    public string Html { get; set; }
    public int? NumberInGroup { get; set; }
}
