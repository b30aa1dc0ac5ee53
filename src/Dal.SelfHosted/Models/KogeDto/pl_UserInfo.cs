/*
 * Row of pl_UserInfo. ResolveVariant finds the participant by Login, and
 * GetAllPlacesInPreparedAuditorium shows the name and document fields.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Личные данные участника или работника
/// </summary>
public class pl_UserInfo
{
    public int Id { get; set; }
    public string Login { get; set; }
    public string Surname { get; set; }
    public string Name { get; set; }
    public string SecondName { get; set; }
    public int DocumentTypeId { get; set; }
    public string DocumentSeries { get; set; }
    public string DocumentNumber { get; set; }
}
