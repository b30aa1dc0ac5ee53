/*
 * Row of main_Subjects holding a subject's code and name.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Предмет
/// </summary>
public class main_Subjects
{
    public int Id { get; set; }
    public int Code { get; set; }
    public string Name { get; set; }
}
