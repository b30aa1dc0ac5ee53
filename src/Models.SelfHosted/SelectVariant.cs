namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Результат выбора варианта
/// </summary>
public class SelectVariant
{
    public string ResultCode { get; set; }
    public int? VariantId { get; set; }
    public int? ExamWorkId { get; set; }
}
