namespace WELSAREX.Dal.SelfHosted.Models;

/// <summary>
/// Бланк ответов экзаменационной работы
/// </summary>
public class Blank
{
    public int BlankTypeId { get; set; }
    public string BlankNumber { get; set; }
    public int? FileId { get; set; }
}
