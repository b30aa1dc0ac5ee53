namespace WELSAREX.Models.SelfHosted.Dto;

/// <summary>
/// Название и дата подготовленного экзамена
/// </summary>
public class PreparedExamName
{
    public string Name { get; set; }
    public DateTime Date { get; set; }

    /// <summary>
    /// Дата экзамена в виде, который показывают страницы
    /// </summary>
    public override string ToString() => Date.ToString("dd.MM.yyyy");
}
