/*
 * Row of main_SubjectTests; GetTestDescription joins it to main_Test through TestId.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Тест по предмету
/// </summary>
public class main_SubjectTests
{
    public int Id { get; set; }
    public int? HtmlTextId { get; set; }
    public int TestId { get; set; }
    public int SubjectExamsId { get; set; }
    public int? ParallelId { get; set; }
}
