/*
 * Row of koge_ParticipantsExamPlaces linking a participant test to an auditorium on a prepared
 * exam. Repository queries join it on PPEExamsID and ParticipantTestID and read the row and column
 * as strings.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Посадочное место участника на подготовленном экзамене
/// </summary>
public class koge_ParticipantsExamPlaces
{
    public int Id { get; set; }
    public int? ParticipantPasswordID { get; set; }
    public int AuditoriumID { get; set; }
    public int PPEExamsID { get; set; }
    public int ParticipantTestID { get; set; }
    public string PlaceRowNum { get; set; }
    public string PlaceColNum { get; set; }
}
