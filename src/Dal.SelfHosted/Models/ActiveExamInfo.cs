/*
 * Flat result row of ExamSetUpRepository.GetActiveExamInfo. Dapper fills the properties by the
 * query's column aliases, so renaming a property needs the matching alias changed.
 */
namespace WELSAREX.Dal.SelfHosted.Models;

/// <summary>
/// Сведения об активном подготовленном экзамене для акта
/// </summary>
public class ActiveExamInfo
{
    public int StationCode { get; set; }
    public int AuditoriumCode { get; set; }
    public int SubjectCode { get; set; }
    public string SubjectName { get; set; }
    public DateTime ExamDate { get; set; }
    /// <summary>
    /// Null when the prepared exam has no seat, because the place is left-joined.
    /// </summary>
    public string PlaceRowNum { get; set; }
    public string PlaceColNum { get; set; }
    /// <summary>
    /// Filled from the prepared exam's CreatedDate.
    /// </summary>
    public DateTime? SeatFileDate { get; set; }
    public Guid PpeExamGuid { get; set; }
}
