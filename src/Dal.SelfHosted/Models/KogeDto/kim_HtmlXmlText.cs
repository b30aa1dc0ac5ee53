/*
 * Row of kim_HtmlXmlText; GetTaskTextHtmlByVariant reads its Html by Id.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Текст КИМ (HTML)
/// </summary>
public class kim_HtmlXmlText
{
    public int Id { get; set; }
    public int? ParentId { get; set; }
    public int? NumberInGroup { get; set; }
    public string Html { get; set; }
}
