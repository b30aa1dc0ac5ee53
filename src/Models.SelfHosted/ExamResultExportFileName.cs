namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Данные для имени файла выгрузки результата
/// </summary>
public class ExamResultExportFileName
{
    public int PpeCode { get; set; }
    public DateTime ExamDate { get; set; }
    public int SubjectCode { get; set; }
    public string AuditoriumCode { get; set; }
    public string PlaceRowNum { get; set; }
    public string PlaceColNum { get; set; }
}
