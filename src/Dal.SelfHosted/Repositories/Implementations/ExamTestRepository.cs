/*
 * Runs a participant's test on the station. It finds the participant and seat of the active
 * prepared exam, chooses a variant, and creates the exam work with blank answers. It saves answers
 * and blanks, finishes the work, and keeps the remaining time in ExamDurations. NewExamWork must
 * come first: it inserts the work with an answer row per task, and SaveAnswer and
 * CreateExamDuration only act on an existing work. A status below 10 marks an open work and 10 or
 * more a finished one; status 1 is the one whose time runs down. Map records live in the Maps
 * table and are exported to a JSON file.
 */
using System.Text.Json;
using Dapper;
using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Models.SelfHosted;
using WELSAREX.Models.SelfHosted.Dto;
using WELSAREX.Models.SelfHosted.SystemFunctions;

namespace WELSAREX.Dal.SelfHosted.Repositories.Implementations;

public class ExamTestRepository : IExamTestRepository
{
    /// <summary>
    /// Шаг уменьшения оставшегося времени: ExamDurationJob запускается раз в 10 секунд
    /// </summary>
    public const int DurationStepSeconds = 10;

    /// <summary>
    /// Файл, в который выгружается список карт: папка export рядом с программой
    /// </summary>
    public static readonly string MapListExportPath = Path.Combine(AppContext.BaseDirectory, "export", "maps.json");

    /// <summary>
    /// Scalar SQL selecting the active prepared exam's Id. It is embedded in parentheses as a
    /// subquery and is also run on its own in CheckActivationCode.
    /// </summary>
    private const string Active = ExamSql.PreparedExamId;

    private readonly IDatabase _db;
    /// <summary>
    /// Used only to validate activation codes.
    /// </summary>
    private readonly ISystemFunctionRepository _systemFunctionRepository;

    public ExamTestRepository(IDatabase db, ISystemFunctionRepository systemFunctionRepository)
    {
        _db = db;
        _systemFunctionRepository = systemFunctionRepository;
    }

    public ParticipantInfo GetParticipantInfo()
    {
        // ParallelId and IsOvz come through left joins and are null when the participant or class
        // row is missing. No seat on the active exam gives null.
        return _db.QueryFirstOrDefault<ParticipantInfo>($@"
            SELECT u.Id AS ParticipantId, t.Id AS ParticipantTestId, c.ParallelId, u.Login, pp.IsOvz, e.ExamStarted
              FROM {ExamSql.Seat}
              LEFT JOIN pl_Participants pp ON pp.Id = u.Id
              LEFT JOIN pl_Classes c ON c.Id = pp.ClassId
             WHERE e.Id = ({Active})");
    }

    /// <summary>
    /// Места аудитории, в которой посадочное место активного экзамена; Selected — это место
    /// </summary>
    public IEnumerable<ParticipantPlaceInfo> GetAllPlacesInPreparedAuditorium()
    {
        // The cur join finds the auditorium of the exam's selected place, and p then takes every
        // place of that auditorium on the same exam. Selected is the 0/1 result of comparing each
        // place with the selected one. Places without a participant test or user row are dropped
        // by the inner joins.
        return _db.Query<ParticipantPlaceInfo>($@"
            SELECT p.Id AS PlaceId, u.Surname, u.Name, u.SecondName, u.DocumentSeries, u.DocumentNumber, p.PlaceRowNum, p.PlaceColNum,
                   p.Id = e.ParticipantExamPlaceId AS Selected
              FROM koge_PPEExams e
              JOIN koge_ParticipantsExamPlaces cur ON cur.Id = e.ParticipantExamPlaceId
              JOIN koge_ParticipantsExamPlaces p ON p.PPEExamsID = e.Id AND p.AuditoriumID = cur.AuditoriumID
              JOIN pl_ParticipantTests t ON t.Id = p.ParticipantTestID
              JOIN pl_UserInfo u ON u.Id = t.ParticipantId
             WHERE e.Id = ({Active})");
    }

    public void SaveKimNumberFileId(int preparedExamId, int fileId)
    {
        _db.Execute("UPDATE koge_PPEExams SET KimNumberFileId = @fileId WHERE Id = @preparedExamId", new { preparedExamId, fileId });
    }

    public void SaveVoiceIsFirst(int preparedExamId, bool voiceIsFirst)
    {
        _db.Execute("UPDATE koge_PPEExams SET VoiceIsFirst = @voiceIsFirst WHERE Id = @preparedExamId", new { preparedExamId, voiceIsFirst });
    }

    /// <summary>
    /// Начало активного экзамена и длительность теста; null, пока экзамен не начат
    /// </summary>
    public ActiveExamStartedEntity GetActiveExamStarted()
    {
        // Duration falls back to 0 when the schedule has no test settings.
        return _db.QueryFirstOrDefault<ActiveExamStartedEntity>($@"
            SELECT e.ExamStarted, COALESCE(ts.Duration, 0) AS Duration
              FROM koge_PPEExams e JOIN sh_ExamShedule s ON s.Id = e.ExamSheduleID {ExamSql.TestSettingsOfSchedule}
             WHERE e.Id = ({Active}) AND e.ExamStarted IS NOT NULL");
    }

    public int? GetSubjecttestByParticipantTest(int participantTestId)
    {
        // Null when the participant test or its subject test is not found.
        return _db.QueryFirstOrDefault<int?>($@"
            SELECT d.SubjectTestId FROM pl_ParticipantTests t JOIN sh_ExamShedule s ON s.Id = t.SheduleId {ExamSql.SubjectTestOfSchedule}
             WHERE t.Id = @participantTestId", new { participantTestId });
    }

    public TestDescription GetTestDescription(int subjectTestId)
    {
        return _db.QueryFirstOrDefault<TestDescription>(@"
            SELECT mt.Name, mt.Description, mt.Duration FROM main_SubjectTests st JOIN main_Test mt ON mt.Id = st.TestId
             WHERE st.Id = @subjectTestId", new { subjectTestId });
    }

    public int GetSubjectTestId(int examWorkId)
    {
        // Unlike GetSubjecttestByParticipantTest, a missing row gives 0 rather than null.
        return _db.QueryFirstOrDefault<int>($@"
            SELECT d.SubjectTestId FROM ExamWorks w
              JOIN pl_ParticipantTests t ON t.Id = w.ParticipantTestId
              JOIN sh_ExamShedule s ON s.Id = t.SheduleId {ExamSql.SubjectTestOfSchedule}
             WHERE w.Id = @examWorkId", new { examWorkId });
    }

    /// <summary>
    /// Код организатора активного подготовленного экзамена
    /// </summary>
    public bool CheckActivationCode(string activationCode)
    {
        // Runs the active-exam query on its own. Without an active prepared exam the Id defaults
        // to 0, and that 0 is what the code is checked against.
        return _systemFunctionRepository.IsActivationCodeValid(activationCode, _db.QueryFirstOrDefault<int>(Active));
    }

    /// <summary>
    /// Секунды до начала экзамена по расписанию; 0, если оно наступило
    /// </summary>
    public int GetTimeBeforeExamWorkByParticipantTestId(int participantTestId)
    {
        // Compared with the local clock. No matching test gives DateTime's default value, which
        // lies far in the past, so the result is 0.
        var start = _db.QueryFirstOrDefault<DateTime>(@"
            SELECT s.Date FROM pl_ParticipantTests t JOIN sh_ExamShedule s ON s.Id = t.SheduleId WHERE t.Id = @participantTestId",
            new { participantTestId });
        // Fractions are cut off: a start of 10:05:00 and a current time of 10:00:30.6 give 269.4
        // seconds, returned as 269.
        return (int)Math.Max(0, (start - DateTime.Now).TotalSeconds);
    }

    /// <summary>
    /// Вариант участника по предмету теста из загруженной спецификации. Есть работа по одному из вариантов:
    /// VariantExist, пока она не завершена, иначе AllVariantFinish. Работы нет: VariantExist с вариантом, выбранным по Id
    /// участника, или VariantNotFound, если вариантов нет.
    /// </summary>
    public SelectVariant ResolveVariant(string login, int subjectTestId)
    {
        // The newest user row with this login wins; an unknown login gives 0.
        var participantId = _db.QueryFirstOrDefault<int>("SELECT Id FROM pl_UserInfo WHERE Login = @login ORDER BY Id DESC LIMIT 1", new { login });
        // Variants are the kim_Variants rows matching the subject test's subject code and exam
        // date. They are ordered by Id so the index pick below is repeatable.
        var variants = _db.Query<int>(@"
            SELECT v.Id FROM main_SubjectTests st JOIN kim_Variants v ON v.SubjectCode = st.SubjectCode AND v.ExamDate = st.ExamDate
             WHERE st.Id = @subjectTestId ORDER BY v.Id", new { subjectTestId });
        // Dapper expands @variants into a list of parameters, and an empty list matches no work.
        // The newest work on any of these variants is taken.
        var work = _db.QueryFirstOrDefault<ExamWork>(
            "SELECT Id, Status, VariantId FROM ExamWorks WHERE ParticipantId = @participantId AND VariantId IN @variants ORDER BY Id DESC LIMIT 1",
            new { participantId, variants });

        if (work != null)
        {
            // A found work is returned whatever its status; ExamWorkId is set only in this branch.
            return new SelectVariant
            {
                ResultCode = work.Status < 10 ? "VariantExist" : "AllVariantFinish",
                VariantId = work.VariantId,
                ExamWorkId = work.Id
            };
        }

        if (variants.Count == 0)
            return new SelectVariant { ResultCode = "VariantNotFound" };

        // Spreads participants over the variants by Id: participant 17 with three variants gets
        // index 17 % 3 = 2, the third variant. The same participant maps to the same variant as
        // long as the list is unchanged.
        return new SelectVariant { ResultCode = "VariantExist", VariantId = variants[participantId % variants.Count] };
    }

    public List<TaskTextHtml> GetTaskTextHtmlByVariant(int variantId)
    {
        return _db.Query<TaskTextHtml>(@"
            SELECT vt.Id AS VariantTaskId, vt.Number, h.Html FROM kim_VariantTasks vt LEFT JOIN kim_HtmlXmlText h ON h.Id = vt.HtmlTextId
             WHERE vt.VariantId = @variantId ORDER BY vt.Number", new { variantId });
    }

    /// <summary>
    /// Новая идущая работа на активном экзамене с пустыми ответами на все задания варианта
    /// </summary>
    public int? NewExamWork(string login, int participantId, int participantTestId, int variantId, int duration)
    {
        // Both inserts share one transaction. If filling the answers fails, the work insert is
        // rolled back too, so no work is left without its answer rows.
        return _db.InTransaction((con, tx) =>
        {
            // The work is tied to the active prepared exam, starts with status 1 and stores the
            // extra duration that CreateExamDuration later adds; RETURNING hands back the new Id.
            var examWorkId = con.ExecuteScalar<int>($@"
                INSERT INTO ExamWorks (PreparedExamId, ParticipantId, ParticipantTestId, VariantId, Login, Status, Created, Duration)
                VALUES (({Active}), @participantId, @participantTestId, @variantId, @login, 1, @now, @duration) RETURNING Id",
                new { login, participantId, participantTestId, variantId, duration, now = DateTime.UtcNow }, tx);
            // Creates one empty answer row per task of the variant, in task order. SaveAnswer
            // later only updates these rows and never inserts.
            con.Execute(@"INSERT INTO ExamWorkAnswers (ExamWorkId, VariantTaskId)
                SELECT @examWorkId, Id FROM kim_VariantTasks WHERE VariantId = @variantId ORDER BY Number", new { examWorkId, variantId }, tx);
            return (int?)examWorkId;
        });
    }

    public void SetExamToFinishedByEndOfPassedTime(int examWorkId)
    {
        // Only open works change, so a finished work keeps its status and finish time. Status 11
        // marks a work finished by time.
        _db.Execute("UPDATE ExamWorks SET Status = 11, Finished = @now WHERE Id = @examWorkId AND Status < 10",
            new { examWorkId, now = DateTime.UtcNow });
    }

    /// <summary>
    /// Работа участника из его параллели с ответами; null, если такой нет
    /// </summary>
    public ExamWork LoadExamWork(int participantId, int examWorkId, int parallelId)
    {
        // The parallel is checked through the participant's class. A work of another participant
        // or another parallel gives null.
        var work = _db.QueryFirstOrDefault<ExamWork>(@"
            SELECT w.Id, w.Status, w.VariantId FROM ExamWorks w
              JOIN pl_Participants pp ON pp.Id = w.ParticipantId
              JOIN pl_Classes c ON c.Id = pp.ClassId
             WHERE w.Id = @examWorkId AND w.ParticipantId = @participantId AND c.ParallelId = @parallelId",
            new { participantId, examWorkId, parallelId });
        if (work != null)
        {
            // Answers are loaded only for a found work, ordered by task number.
            work.Answers = _db.Query<ExamWorkAnswer>(@"
                SELECT a.Id, a.VariantTaskId, vt.Number, vt.TaskTypeCode, vt.IsVoice, a.Answer
                  FROM ExamWorkAnswers a JOIN kim_VariantTasks vt ON vt.Id = a.VariantTaskId
                 WHERE a.ExamWorkId = @examWorkId ORDER BY vt.Number", new { examWorkId });
        }
        return work;
    }

    /// <summary>
    /// Ставит работе участника статус; статусы от 10 завершают её
    /// </summary>
    public void FinishExamWork(int participantId, int examWorkId, int status)
    {
        // Finished is stamped only when the new status is 10 or more; a lower status leaves it as
        // it was. Because of the ParticipantId condition, another participant's work is left
        // unchanged.
        _db.Execute(@"
            UPDATE ExamWorks SET Status = @status, Finished = CASE WHEN @status >= 10 THEN @now ELSE Finished END
             WHERE Id = @examWorkId AND ParticipantId = @participantId", new { participantId, examWorkId, status, now = DateTime.UtcNow });
    }

    public void SetUseBlanks(int participantId, long examWorkId, bool? useBlanks)
    {
        _db.Execute("UPDATE ExamWorks SET UseBlanks = @useBlanks WHERE Id = @examWorkId AND ParticipantId = @participantId",
            new { participantId, examWorkId, useBlanks });
    }

    public void SaveComplectName(long examWorkId, string complectName)
    {
        _db.Execute("UPDATE ExamWorks SET ComplectName = @complectName WHERE Id = @examWorkId", new { examWorkId, complectName });
    }

    public List<string> GetExamWorkBlanks(long examWorkId)
    {
        // Returned in Id order.
        return _db.Query<string>("SELECT BlankNumber FROM ExamWorkBlanks WHERE ExamWorkId = @examWorkId ORDER BY Id", new { examWorkId });
    }

    /// <summary>
    /// Номер бланка уникален по всей станции: занятый другой работой отвергается БД
    /// </summary>
    public void NewBlank(long examWorkId, string blankNumber)
    {
        // Trims the number before storing, so " 123 " and "123" are the same blank. A failed
        // uniqueness check surfaces as an exception from Execute.
        _db.Execute("INSERT INTO ExamWorkBlanks (ExamWorkId, BlankNumber) VALUES (@examWorkId, @blankNumber)",
            new { examWorkId, blankNumber = blankNumber.Trim() });
    }

    /// <summary>
    /// Ответы идущей работы участника, чей номер КИМ (регистрационный код) передан
    /// </summary>
    public void SaveAnswers(string registrationCode, ParticipantAnswer[] answers)
    {
        // The newest open work whose participant test carries this KIM number decides the
        // participant.
        var participantId = _db.QueryFirstOrDefault<int?>(@"
            SELECT w.ParticipantId FROM ExamWorks w JOIN pl_ParticipantTests t ON t.Id = w.ParticipantTestId
             WHERE t.KimNumber = @registrationCode AND w.Status < 10 ORDER BY w.Id DESC LIMIT 1", new { registrationCode });
        // Nothing is saved when no open work matches.
        if (participantId == null)
            throw new ApplicationException("Не найдена идущая работа с регистрационным кодом " + registrationCode);

        foreach (var answer in answers)
        {
            // Each answer is a separate statement, so answers written before a failing one stay
            // written. Answers outside the participant's open work are skipped silently, because
            // SaveAnswer returns null for them.
            SaveAnswer(participantId.Value, answer);
        }
    }

    /// <summary>
    /// Записывает ответ в незавершённую работу участника; Id ответа или null, если такого ответа у него нет.
    /// Ответ на задание с файлом несёт Id загруженного файла в поле FileId.
    /// </summary>
    public int? SaveAnswer(int participantId, ParticipantAnswer answer)
    {
        // The stored content is HtmlText when present, otherwise the JSON of Answers. FileId is
        // taken from that JSON only for a file task with valid JSON, so {"FileId":42} gives 42; in
        // every other case the CASE yields NULL and clears any earlier file link. RETURNING gives
        // the answer Id, or null when the Id is unknown, belongs to another participant, or the
        // work is finished.
        return _db.QueryFirstOrDefault<int?>(@"
            UPDATE ExamWorkAnswers SET Answer = @content, Changed = @now,
                   FileId = CASE WHEN (SELECT IsFile FROM kim_VariantTasks WHERE Id = VariantTaskId) = 1 AND json_valid(@content)
                                 THEN json_extract(@content, '$.FileId') END
             WHERE Id = @AnswerId AND ExamWorkId IN (SELECT Id FROM ExamWorks WHERE ParticipantId = @participantId AND Status < 10)
            RETURNING Id",
            new { participantId, answer.AnswerId, content = answer.HtmlText ?? JsonSerializer.Serialize(answer.Answers), now = DateTime.UtcNow });
    }

    public int? UpdateAnswer(int participantId, ParticipantAnswer answer)
    {
        // Runs the same update as SaveAnswer; there is no separate insert path.
        return SaveAnswer(participantId, answer);
    }

    public void CreateCheckSum(CheckSum model)
    {
        // Binds model.Value and model.ExamWorkId by property name.
        _db.Execute("UPDATE ExamWorks SET CheckSum = @Value WHERE Id = @ExamWorkId", model);
    }

    /// <summary>
    /// Запись оставшегося времени работы: длительность теста и добавка работы, в секундах. Первая работа начинает экзамен.
    /// </summary>
    public void CreateExamDuration(int examWorkId)
    {
        _db.InTransaction((con, tx) =>
        {
            // Remaining time is (test duration + the work's extra minutes) * 60, so 90 + 15 gives
            // 6300 seconds. INSERT OR IGNORE skips the row on a constraint conflict instead of
            // failing. ExamStarted is set only while it is still null, so the first work's start
            // time stays. Both statements run in one command inside one transaction.
            con.Execute($@"
                INSERT OR IGNORE INTO ExamDurations (ExamWorkId, RemainingSeconds)
                SELECT w.Id, (COALESCE(ts.Duration, 0) + w.Duration) * 60 FROM {ExamSql.WorkSchedule} {ExamSql.TestSettingsOfSchedule}
                 WHERE w.Id = @examWorkId;
                UPDATE koge_PPEExams SET ExamStarted = @now
                 WHERE Id = (SELECT PreparedExamId FROM ExamWorks WHERE Id = @examWorkId) AND ExamStarted IS NULL",
                new { examWorkId, now = DateTime.UtcNow }, tx);
        });
    }

    public void ClearExamDuration()
    {
        // Removes the remaining time of every work, not just one.
        _db.Execute("DELETE FROM ExamDurations");
    }

    /// <summary>
    /// Уменьшает оставшееся время идущих работ (статус 1); на паузе и завершённые не меняются
    /// </summary>
    public void DecreaseExamDuration()
    {
        // Clamped at 0: 7 seconds left minus the 10-second step gives 0, not -3.
        _db.Execute(@"
            UPDATE ExamDurations SET RemainingSeconds = max(RemainingSeconds - @DurationStepSeconds, 0)
             WHERE ExamWorkId IN (SELECT Id FROM ExamWorks WHERE Status = 1)", new { DurationStepSeconds });
    }

    public void SaveLocalTimerValue(int examWorkId, int value)
    {
        _db.Execute("UPDATE ExamWorks SET LocalTimerValue = @value WHERE Id = @examWorkId", new { examWorkId, value });
    }

    public IEnumerable<MapEntity> MapList()
    {
        return _db.Query<MapEntity>("SELECT Id, Name, Description, Data FROM Maps ORDER BY Id");
    }

    public int SaveMapEntity(MapEntity mapEntity)
    {
        // Returns the new Id through RETURNING.
        return _db.QueryFirstOrDefault<int>("INSERT INTO Maps (Name, Description, Data) VALUES (@Name, @Description, @Data) RETURNING Id", mapEntity);
    }

    public void UpdateMapEntity(MapEntity mapEntity)
    {
        // Matched by Id; an unknown Id changes nothing.
        _db.Execute("UPDATE Maps SET Name = @Name, Description = @Description, Data = @Data WHERE Id = @Id", mapEntity);
    }

    public MapsSettings GetMapsettings()
    {
        // Count is read from the database. The path is the fixed export location, whether or not a
        // file exists there.
        return new MapsSettings { Count = _db.QueryFirstOrDefault<int>("SELECT count(*) FROM Maps"), ExportPath = MapListExportPath };
    }

    /// <summary>
    /// Выгружает список карт в JSON-файл <see cref="MapListExportPath"/>
    /// </summary>
    public void ExportMapList()
    {
        // Creates the export folder if it is missing and leaves an existing one as it is.
        Directory.CreateDirectory(Path.GetDirectoryName(MapListExportPath));
        // Overwrites any earlier export. The maps are read under the database lock, and the file
        // is written after the lock is released.
        File.WriteAllText(MapListExportPath, JsonSerializer.Serialize(MapList()));
    }
}
