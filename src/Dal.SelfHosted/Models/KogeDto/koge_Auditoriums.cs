/*
 * Row of koge_Auditoriums; queries join it by Id and read Code and Name.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Аудитория ППЭ
/// </summary>
public class koge_Auditoriums
{
    public int Id { get; set; }
    public int PPEID { get; set; }
    public int Code { get; set; }
    public string Name { get; set; }
}
