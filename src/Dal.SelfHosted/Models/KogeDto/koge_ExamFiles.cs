namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Файл подготовленного экзамена
/// </summary>
public class koge_ExamFiles
{
    public int ExamID { get; set; }
    public int FileID { get; set; }
    public int FileType { get; set; }
}
