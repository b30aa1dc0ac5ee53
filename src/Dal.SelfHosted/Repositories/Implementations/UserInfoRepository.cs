/*
 * Answers identity, seating and status questions about the station's active prepared exam and its
 * participant. Active is the scalar query for that exam's Id and is used in parentheses as a
 * subquery. Seat supplies the aliases e, t and u for the exam, participant test and user, and
 * PlaceParticipant walks from an exam place to its participant. Corrections are saved first and
 * then applied by UpdateUserDataFromCorrection. Closing for absence flags the exam before it
 * closes or creates the work.
 */
using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Models.SelfHosted;
using WELSAREX.Models.SelfHosted.Dto;
using WELSAREX.Web.SelfHosted.Models;

namespace WELSAREX.Dal.SelfHosted.Repositories.Implementations;

public class UserInfoRepository : IUserInfoRepository
{
    private const string Seat = ExamSql.Seat;
    private const string Active = ExamSql.PreparedExamId;

    /// <summary>
    /// These are inner joins, so a place without a participant test or user row drops out of every
    /// query that uses this fragment.
    /// </summary>
    private const string PlaceParticipant = @"koge_ParticipantsExamPlaces p
        JOIN pl_ParticipantTests t ON t.Id = p.ParticipantTestID
        JOIN pl_UserInfo u ON u.Id = t.ParticipantId";

    private readonly IDatabase _db;

    public UserInfoRepository(IDatabase db)
    {
        _db = db;
    }

    /// <summary>
    /// Личные данные по логину (при повторной загрузке архива — последние) с организацией участника или работника
    /// </summary>
    public UserInfoModel GetUserInfo(string userName)
    {
        // A user may be both participant and worker, or have several worker rows. The organization
        // comes from the participant's OOId when it is set, otherwise from the worker's. LIMIT 1
        // with Id descending keeps the row with the highest Id.
        return _db.QueryFirstOrDefault<UserInfoModel>(@"
            SELECT u.Id, u.Login, u.Surname, u.Name, u.SecondName, CAST(u.DocumentTypeId AS TEXT) AS DocumentType,
                   u.DocumentSeries, u.DocumentNumber, o.Name AS OrganizationName
              FROM pl_UserInfo u
              LEFT JOIN pl_Participants pp ON pp.Id = u.Id
              LEFT JOIN pl_StationWorkers w ON w.UserInfoId = u.Id
              LEFT JOIN pl_OO o ON o.Id = COALESCE(pp.OOId, w.OOId)
             WHERE u.Login = @userName ORDER BY u.Id DESC LIMIT 1", new { userName });
    }

    public UserInfo GetActiveUserInfo()
    {
        // There are no parameters because the Active subquery picks the exam. The LEFT JOINs keep
        // the user when the class or parallel is missing, leaving ParallelId null.
        return _db.QueryFirstOrDefault<UserInfo>($@"
            SELECT u.Id AS ParticipantId, k.Uid AS ParallelId, u.Login, u.Surname, u.Name, u.SecondName, t.KimNumber
              FROM {Seat}
              LEFT JOIN pl_Participants pp ON pp.Id = u.Id
              LEFT JOIN pl_Classes c ON c.Id = pp.ClassId
              LEFT JOIN kimc_Parallels k ON k.Id = c.ParallelId
             WHERE e.Id = ({Active})");
    }

    /// <summary>
    /// Специалист должен быть назначен на подготовленный экзамен станции; иначе код ошибки и её описание
    /// </summary>
    public CodeNamedDto<string> VerifyAuthSpecialistUser(string userName)
    {
        // Counts every koge_WorkerOnExam row linked to the login; any positive count passes.
        var assigned = _db.QueryFirstOrDefault<long>(@"
            SELECT count(*) FROM koge_WorkerOnExam w
              JOIN pl_StationWorkers s ON s.Id = w.StationWorkerID
              JOIN pl_UserInfo u ON u.Id = s.UserInfoId
             WHERE u.Login = @userName", new { userName });
        // Success returns a CodeNamedDto with Code and Name unset, so callers tell the two cases
        // apart by Code.
        return assigned > 0
            ? new CodeNamedDto<string>()
            : new CodeNamedDto<string> { Code = "invalid_grant", Name = "Специалист не назначен на экзамены станции." };
    }

    public int? GetActivePrepredExamStatus()
    {
        // Returns null when the active exam has no status or no row matches.
        return _db.QueryFirstOrDefault<int?>($"SELECT StatusId FROM koge_PPEExams WHERE Id = ({Active})");
    }

    public int GetActivePreparedExamId()
    {
        return _db.QueryFirstOrDefault<int>(Active);
    }

    public int GetExamWorkIdByPreparedExamId(int preparedExamId)
    {
        // Several works may share a prepared exam; the one with the highest Id is returned.
        return _db.QueryFirstOrDefault<int>("SELECT Id FROM ExamWorks WHERE PreparedExamId = @preparedExamId ORDER BY Id DESC LIMIT 1",
            new { preparedExamId });
    }

    /// <summary>
    /// Активный экзамен, оставшийся в статусе «идёт работа» (6) после завершения его последней работы, переводится в статус
    /// «результаты» (7)
    /// </summary>
    public void FixCurrentExamStatusID_Geo20211127()
    {
        // The correlated subquery reads the status of the exam's latest work. At 12 the exam moves
        // from 6 to 7; at 5 nothing changes. With no works the subquery yields NULL and the row is
        // left alone. Running it again does nothing once the status is 7.
        _db.Execute($@"
            UPDATE koge_PPEExams SET StatusId = 7
             WHERE Id = ({Active}) AND StatusId = 6
               AND (SELECT Status FROM ExamWorks w WHERE w.PreparedExamId = koge_PPEExams.Id ORDER BY w.Id DESC LIMIT 1) >= 10");
    }

    /// <summary>
    /// Очистка нужна, если работа не этого участника или участник не из этой параллели
    /// </summary>
    public bool IsSessionClearNeeded(int participantId, int examWorkId, Guid parallelId)
    {
        // The joins are inner, so a work whose participant has no class or parallel also counts as
        // a mismatch. Example: the right participant with a different parallel Uid gives a count
        // of 0, so the result is true.
        return _db.QueryFirstOrDefault<long>(@"
            SELECT count(*) FROM ExamWorks w
              JOIN pl_Participants pp ON pp.Id = w.ParticipantId
              JOIN pl_Classes c ON c.Id = pp.ClassId
              JOIN kimc_Parallels k ON k.Id = c.ParallelId
             WHERE w.Id = @examWorkId AND w.ParticipantId = @participantId AND k.Uid = @parallelId",
            new { participantId, examWorkId, parallelId }) == 0;
    }

    /// <summary>
    /// Each wrapper turns on at least one of the two tests; with both off, FindParticipant would
    /// return the first place row.
    /// </summary>
    public FoundParticipant GetUserByFioAndDocument(AnyUserRegister value) => FindParticipant(value, true, true);

    public FoundParticipant GetUserByDocument(AnyUserRegister value) => FindParticipant(value, false, true);

    public FoundParticipant GetUserByFio(AnyUserRegister value) => FindParticipant(value, true, false);

    /// <summary>
    /// Участник активного подготовленного экзамена с теми же ФИО и/или серией и номером документа (без учёта регистра и
    /// пробелов по краям)
    /// </summary>
    private FoundParticipant FindParticipant(AnyUserRegister value, bool byFio, bool byDocument)
    {
        // Null and empty compare as equal after trimming, and ' abc ' matches 'ABC'.
        static bool Same(string a, string b) => string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);

        // All participant places of the active exam are loaded, then filtered in memory with Same.
        var participants = _db.Query<FoundParticipant>($@"
            SELECT u.Id, u.Surname, u.Name, u.SecondName, u.DocumentSeries, u.DocumentNumber, u.DocumentTypeId AS DocumentType,
                   c.Name AS Class, o.Name AS School, p.PPEExamsID AS ExamId, p.Id AS ParticipantExamPlaceId
              FROM {PlaceParticipant}
              LEFT JOIN pl_Participants pp ON pp.Id = u.Id
              LEFT JOIN pl_Classes c ON c.Id = pp.ClassId
              LEFT JOIN pl_OO o ON o.Id = pp.OOId
             WHERE p.PPEExamsID = ({Active})");
        // Each parenthesised group is true when its flag is off, because && binds tighter than ||.
        // A group whose flag is on needs every one of its fields to match. The first matching
        // place is returned, or null when none matches.
        return participants.FirstOrDefault(x =>
            (!byFio || Same(x.Surname, value.Surname) && Same(x.Name, value.Name) && Same(x.SecondName, value.SecondName)) &&
            (!byDocument || Same(x.DocumentSeries, value.DocumentSeries) && Same(x.DocumentNumber, value.DocumentNumber)));
    }

    public int GetDocumentTypeByPreparedExamId(int preparedExamId)
    {
        return _db.QueryFirstOrDefault<int>($"SELECT u.DocumentTypeId FROM {Seat} WHERE e.Id = @preparedExamId", new { preparedExamId });
    }

    /// <summary>
    /// Аудитории с местами подготовленного экзамена: Code — Id аудитории
    /// </summary>
    public List<CodeNamedDto<string>> GetAuditoriomListByPreparedExamId(int preparedExamId)
    {
        // GROUP BY a.Id lists each auditorium once even though it has many places. Rows are
        // ordered by a.Code, while Code in the result holds the Id as text.
        return _db.Query<CodeNamedDto<string>>(@"
            SELECT CAST(a.Id AS TEXT) AS Code, a.Name FROM koge_ParticipantsExamPlaces p JOIN koge_Auditoriums a ON a.Id = p.AuditoriumID
             WHERE p.PPEExamsID = @preparedExamId GROUP BY a.Id ORDER BY a.Code", new { preparedExamId });
    }

    public List<string> GetAuditoriomRowsList(int preparedExamId, int auditoriumId)
    {
        // Sorting by length first orders numeric text naturally: '1', '2', '10' instead of '1',
        // '10', '2'.
        return _db.Query<string>(@"
            SELECT DISTINCT PlaceRowNum FROM koge_ParticipantsExamPlaces WHERE PPEExamsID = @preparedExamId AND AuditoriumID = @auditoriumId
             ORDER BY length(PlaceRowNum), PlaceRowNum", new { preparedExamId, auditoriumId });
    }

    public List<NamedDto> GetAuditoriumColsList(int preparedExamId, int auditoriumId, string placeRowNum)
    {
        // Id is the place Id, which can be passed to GetParticipantFioInfo or stored with
        // UpdateParticipantExamPlaceInPreparedExam.
        return _db.Query<NamedDto>(@"
            SELECT Id, PlaceColNum AS Name FROM koge_ParticipantsExamPlaces
             WHERE PPEExamsID = @preparedExamId AND AuditoriumID = @auditoriumId AND PlaceRowNum = @placeRowNum ORDER BY PlaceColNum",
            new { preparedExamId, auditoriumId, placeRowNum });
    }

    public List<NamedDto> GetAuditoriomPlacesList(int preparedExamId, int auditoriumId)
    {
        // Name joins the row and column, so row '3' and column '2' give '3-2'. Rows sort by
        // length, then value, as in the rows list.
        return _db.Query<NamedDto>(@"
            SELECT Id, PlaceRowNum || '-' || PlaceColNum AS Name FROM koge_ParticipantsExamPlaces
             WHERE PPEExamsID = @preparedExamId AND AuditoriumID = @auditoriumId ORDER BY length(PlaceRowNum), PlaceRowNum, PlaceColNum",
            new { preparedExamId, auditoriumId });
    }

    public ParticipantPlaceInfo GetParticipantFioInfo(int participantPlaceId)
    {
        // Because of the inner joins, a place without a participant or an auditorium yields null.
        return _db.QueryFirstOrDefault<ParticipantPlaceInfo>($@"
            SELECT p.Id AS PlaceId, u.Surname, u.Name, u.SecondName, u.DocumentSeries, u.DocumentNumber,
                   CAST(a.Code AS TEXT) AS AuditoriumCode, a.Name AS AuditoriumName, p.PlaceRowNum, p.PlaceColNum
              FROM {PlaceParticipant} JOIN koge_Auditoriums a ON a.Id = p.AuditoriumID
             WHERE p.Id = @participantPlaceId", new { participantPlaceId });
    }

    public PreparedExamName GetPreparedExamName(int preparedExamId)
    {
        // Several main_SubjectExams rows may share a code; the one with the highest Id supplies
        // the name.
        return _db.QueryFirstOrDefault<PreparedExamName>(@"
            SELECT se.Name, s.Date FROM koge_PPEExams e
              JOIN sh_ExamShedule s ON s.Id = e.ExamSheduleID
              JOIN main_SubjectExams se ON se.Code = s.SubjectCode
             WHERE e.Id = @preparedExamId ORDER BY se.Id DESC LIMIT 1", new { preparedExamId });
    }

    public int GetSubjectTestId(int preparedExamId)
    {
        // The schedule row s is joined to the subject test through the ExamSql fragment that
        // supplies d.
        return _db.QueryFirstOrDefault<int>($@"
            SELECT d.SubjectTestId FROM koge_PPEExams e JOIN sh_ExamShedule s ON s.Id = e.ExamSheduleID {ExamSql.SubjectTestOfSchedule}
             WHERE e.Id = @preparedExamId", new { preparedExamId });
    }

    public UserFullName GetCurrentUserFullName(int participantPlaceId)
    {
        // Looks up the participant by exam place; the next method goes through the seat of a
        // prepared exam instead.
        return _db.QueryFirstOrDefault<UserFullName>($"SELECT u.Surname, u.Name, u.SecondName FROM {PlaceParticipant} WHERE p.Id = @participantPlaceId",
            new { participantPlaceId });
    }

    public UserFullName GetCurrentUserFullNameByPreparedExamId(int preparedExamId)
    {
        return _db.QueryFirstOrDefault<UserFullName>($"SELECT u.Surname, u.Name, u.SecondName FROM {Seat} WHERE e.Id = @preparedExamId",
            new { preparedExamId });
    }

    public string GetKimNumberByPreparedExamId(int preparedExamId)
    {
        return _db.QueryFirstOrDefault<string>($"SELECT t.KimNumber FROM {Seat} WHERE e.Id = @preparedExamId", new { preparedExamId });
    }

    public int GetParticipantExamPlaceId(int preparedExamId)
    {
        // A missing exam row or an unset place gives 0.
        return _db.QueryFirstOrDefault<int?>("SELECT ParticipantExamPlaceId FROM koge_PPEExams WHERE Id = @preparedExamId",
            new { preparedExamId }) ?? 0;
    }

    public void SaveCorrection(InfoCorrection correction)
    {
        // Created is in UTC. Each call adds a row, and UpdateUserDataFromCorrection reads only the
        // newest one.
        _db.Execute(@"
            INSERT INTO koge_Corrections (PreparedExamId, Surname, Name, SecondName, DocumentSeries, DocumentNumber, Created)
            VALUES (@PreparedExamId, @Surname, @Name, @SecondName, @DocumentSeries, @DocumentNumber, @now)",
            new { correction.PreparedExamId, correction.Surname, correction.Name, correction.SecondName,
                  correction.DocumentSeries, correction.DocumentNumber, now = DateTime.UtcNow });
    }

    /// <summary>
    /// Переносит в данные участника на месте экзамена заполненные поля последней его корректировки
    /// </summary>
    public void UpdateUserDataFromCorrection(int preparedExamId)
    {
        // NULLIF turns empty fields into NULL, so they keep the stored value; a correction with
        // only a new surname changes just the surname. With no correction, the FROM subquery is
        // empty and nothing is updated. Corrections stay until DeleteCorrectionByPreparedExamId
        // removes them.
        _db.Execute($@"
            UPDATE pl_UserInfo SET
                   Surname = COALESCE(NULLIF(c.Surname, ''), pl_UserInfo.Surname),
                   Name = COALESCE(NULLIF(c.Name, ''), pl_UserInfo.Name),
                   SecondName = COALESCE(NULLIF(c.SecondName, ''), pl_UserInfo.SecondName),
                   DocumentSeries = COALESCE(NULLIF(c.DocumentSeries, ''), pl_UserInfo.DocumentSeries),
                   DocumentNumber = COALESCE(NULLIF(c.DocumentNumber, ''), pl_UserInfo.DocumentNumber)
              FROM (SELECT * FROM koge_Corrections WHERE PreparedExamId = @preparedExamId ORDER BY Id DESC LIMIT 1) c
             WHERE pl_UserInfo.Id = (SELECT u.Id FROM {Seat} WHERE e.Id = @preparedExamId)", new { preparedExamId });
    }

    public void DeleteCorrectionByPreparedExamId(int preparedExamId)
    {
        // Removes every correction of the exam, not only the newest.
        _db.Execute("DELETE FROM koge_Corrections WHERE PreparedExamId = @preparedExamId", new { preparedExamId });
    }

    public void UpdateParticipantExamPlaceInPreparedExam(int preparedExamId, int participantExamPlaceId)
    {
        // Stores the chosen place, which GetParticipantExamPlaceId later returns.
        _db.Execute("UPDATE koge_PPEExams SET ParticipantExamPlaceId = @participantExamPlaceId WHERE Id = @preparedExamId",
            new { preparedExamId, participantExamPlaceId });
    }

    public ExamTimers GetTimersData(int examWorkId)
    {
        // Duration uses the same sum as GetTimeTill. The LEFT JOIN leaves RemainingSeconds null
        // when ExamDurations has no row for the work.
        return _db.QueryFirstOrDefault<ExamTimers>($@"
            SELECT e.ExamStarted, COALESCE(ts.Duration, 0) + w.Duration AS Duration, d.RemainingSeconds, w.LocalTimerValue
              FROM {ExamSql.WorkSchedule} {ExamSql.TestSettingsOfSchedule}
              LEFT JOIN ExamDurations d ON d.ExamWorkId = w.Id
             WHERE w.Id = @examWorkId", new { examWorkId });
    }

    /// <summary>
    /// Активный подготовленный экзамен, если участник уже определён и экзамен не закрыт (статусы 2–9); иначе 0
    /// </summary>
    public int GetExecutablePreparedExamId()
    {
        return _db.QueryFirstOrDefault<int>($"SELECT Id FROM koge_PPEExams WHERE Id = ({Active}) AND StatusId BETWEEN 2 AND 9");
    }

    public UserNameAndDocument GetUserNameAndDocumentByPreparedExamId(int preparedExamId)
    {
        return _db.QueryFirstOrDefault<UserNameAndDocument>($@"
            SELECT u.Surname, u.Name, u.SecondName, u.DocumentSeries, u.DocumentNumber FROM {Seat} WHERE e.Id = @preparedExamId",
            new { preparedExamId });
    }

    /// <summary>
    /// Отмечает неявку и закрывает работу участника на месте экзамена (статус 12), создавая её, если работы ещё нет;
    /// возвращает Id работы
    /// </summary>
    public int CloseExamByAbsenceOfParticipant(int preparedExamId)
    {
        // The absence is flagged on the exam first, so it is recorded even when the update or
        // insert below changes nothing.
        CloseExamByAbsenceOfParticipantPre(preparedExamId);
        // Looks up the latest work of this exam for the seated participant's test; a result of 0
        // is taken as none found.
        var examWorkId = _db.QueryFirstOrDefault<int>($@"
            SELECT w.Id FROM {Seat} JOIN ExamWorks w ON w.PreparedExamId = e.Id AND w.ParticipantTestId = t.Id
             WHERE e.Id = @preparedExamId ORDER BY w.Id DESC LIMIT 1", new { preparedExamId });
        if (examWorkId > 0)
        {
            // An existing work is closed in place with status 12 and a UTC finish time, and keeps
            // its Id.
            _db.Execute("UPDATE ExamWorks SET Status = 12, Finished = @now WHERE Id = @examWorkId", new { examWorkId, now = DateTime.UtcNow });
            return examWorkId;
        }

        // Otherwise a new work is created already closed, with Created and Finished both set to
        // now. The Seat row supplies the participant, test and login, and RETURNING gives the new
        // Id.
        return _db.QueryFirstOrDefault<int>($@"
            INSERT INTO ExamWorks (PreparedExamId, ParticipantId, ParticipantTestId, Login, Status, Created, Finished)
            SELECT e.Id, u.Id, t.Id, u.Login, 12, @now, @now FROM {Seat} WHERE e.Id = @preparedExamId RETURNING Id",
            new { preparedExamId, now = DateTime.UtcNow });
    }

    /// <summary>
    /// Отмечает неявку участника подготовленного экзамена (до начала работы)
    /// </summary>
    public void CloseExamByAbsenceOfParticipantPre(int preparedExamId)
    {
        // Only the exam flag is set; unlike CloseExamByAbsenceOfParticipant, no work is touched.
        _db.Execute("UPDATE koge_PPEExams SET ParticipantAbsent = 1 WHERE Id = @preparedExamId", new { preparedExamId });
    }
}
