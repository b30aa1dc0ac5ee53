/*
 * Reads what the station shows during setup: the station, subject, date and seat of the active
 * prepared exam, and the current auditorium and place names. Both queries pick the prepared exam
 * whose Id the ExamSql.PreparedExamId subquery returns, so they follow whichever exam that
 * subquery selects.
 */
using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Dal.SelfHosted.Models;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

namespace WELSAREX.Dal.SelfHosted.Repositories.Implementations;

public class ExamSetUpRepository : IExamSetUpRepository
{
    private readonly IDatabase _db;

    public ExamSetUpRepository(IDatabase db)
    {
        _db = db;
    }

    /// <summary>
    /// ППЭ, предмет, дата и посадочное место активного подготовленного экзамена
    /// </summary>
    public ActiveExamInfo GetActiveExamInfo()
    {
        // The left join on subject code can match several subject exam rows; ORDER BY se.Id DESC
        // LIMIT 1 keeps the one with the highest Id. The result is null when there is no active
        // prepared exam.
        return _db.QueryFirstOrDefault<ActiveExamInfo>($@"
            SELECT ppe.Code AS StationCode, a.Code AS AuditoriumCode, s.SubjectCode, se.Name AS SubjectName, s.Date AS ExamDate,
                   p.PlaceRowNum, p.PlaceColNum, e.CreatedDate AS SeatFileDate, e.PpeExamGuid
              FROM koge_PPEExams e
              JOIN koge_PPE ppe ON ppe.Id = e.PPEID
              JOIN sh_ExamShedule s ON s.Id = e.ExamSheduleID
              LEFT JOIN main_SubjectExams se ON se.Code = s.SubjectCode
              LEFT JOIN koge_ParticipantsExamPlaces p ON p.Id = e.ParticipantExamPlaceId
              LEFT JOIN koge_Auditoriums a ON a.Id = p.AuditoriumID
             WHERE e.Id = ({ExamSql.PreparedExamId}) ORDER BY se.Id DESC LIMIT 1");
    }

    public CurrentPlaceNameDto GetCurrentPlaceNameDto()
    {
        // Never returns null: without a matching seat the result is an empty CurrentPlaceNameDto.
        // The auditorium is inner-joined, so a place without an auditorium also gives the empty
        // object.
        return _db.QueryFirstOrDefault<CurrentPlaceNameDto>($@"
            SELECT a.Name AS AuditoriumName, p.PlaceRowNum, p.PlaceColNum, pp.IsOvz
              FROM {ExamSql.Seat}
              JOIN koge_Auditoriums a ON a.Id = p.AuditoriumID
              LEFT JOIN pl_Participants pp ON pp.Id = u.Id
             WHERE e.Id = ({ExamSql.PreparedExamId})") ?? new CurrentPlaceNameDto();
    }
}
