using WELSAREX.Dal.SelfHosted.Models;

namespace WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

/// <summary>
/// Тексты и шаблоны КИМ
/// </summary>
public interface IKimTemplateRepository
{
    string GetHtml(int id);
    HtmlTemplateDto GetHtmlTemplate(int id);
}
