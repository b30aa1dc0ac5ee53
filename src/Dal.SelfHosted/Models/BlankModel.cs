namespace WELSAREX.Dal.SelfHosted.Models;

/// <summary>
/// Бланк ответов для страницы результатов
/// </summary>
public class BlankModel
{
    public int BlankTypeId { get; set; }
    public string BlankNumber { get; set; }
    public int? FileId { get; set; }
}
