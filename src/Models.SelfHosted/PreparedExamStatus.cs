namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Новый статус подготовленного экзамена
/// </summary>
public class PreparedExamStatus
{
    public int PreparedExamId { get; set; }
    public int Status { get; set; }
}
