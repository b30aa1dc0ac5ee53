/*
 * Reads and updates the results of one exam work through IDatabase: answered counts, the
 * percentage, the maximum mark, per-type characteristics, presence, export file name parts, the
 * checksum source, and several work and prepared-exam flags. Each method is a single statement
 * keyed by an Id, so no call order is needed. Answered is a per-answer-row expression that the
 * aggregates sum; changing it changes every count here at once.
 */
using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Dal.SelfHosted.Models.ExamResults;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Models.SelfHosted;

namespace WELSAREX.Dal.SelfHosted.Repositories.Implementations;

public class ExamResultsRepository : IExamResultsRepository
{
    /// <summary>
    /// Used inside sum(), so each answer row adds its truth value: sum(Answered) counts answered
    /// rows and sum(NOT Answered) counts the others.
    /// </summary>
    private const string Answered = ExamSql.Answered;

    private readonly IDatabase _db;

    public ExamResultsRepository(IDatabase db)
    {
        _db = db;
    }

    public ExamInfo GetInfo(int examWorkId)
    {
        // The select list uses the aliases w, d and e bound by the ExamSql fragments. t is
        // left-joined, so KimNumber is null when the work has no participant test row, and the
        // result is null when no work has this Id.
        return _db.QueryFirstOrDefault<ExamInfo>($@"
            SELECT w.Id, w.Status, w.PreparedExamId, d.SubjectTestId, t.KimNumber, e.FirstPartFinished, w.RemovedFromExam
              FROM {ExamSql.WorkSchedule} {ExamSql.SubjectTestOfSchedule}
              LEFT JOIN pl_ParticipantTests t ON t.Id = w.ParticipantTestId
             WHERE w.Id = @examWorkId", new { examWorkId });
    }

    /// <summary>
    /// Заданий с ответом и без; верность ответов на станции не проверяется
    /// </summary>
    public CountByStatus GetExecutionPercentageForChart(int examWorkId)
    {
        // COALESCE turns the NULL sums of a work with no answer rows into 0. Example: 5 answered
        // of 8 gives Success 5 and NoAnswer 3.
        return _db.QueryFirstOrDefault<CountByStatus>($@"
            SELECT COALESCE(sum({Answered}), 0) AS Success, COALESCE(sum(NOT {Answered}), 0) AS NoAnswer
              FROM ExamWorkAnswers a WHERE a.ExamWorkId = @examWorkId", new { examWorkId });
    }

    /// <summary>
    /// Доля заданий с ответом, в процентах; null, если заданий нет
    /// </summary>
    public string GetKnowLevel(int examWorkId)
    {
        // Integer division rounds down: 7 answered of 9 gives 100 * 7 / 9 = 77, returned as "77%".
        return _db.QueryFirstOrDefault<string>($@"
            SELECT CAST(100 * sum({Answered}) / count(*) AS TEXT) || '%' FROM ExamWorkAnswers a WHERE a.ExamWorkId = @examWorkId",
            new { examWorkId });
    }

    public MarkInfo GetMarkInfo(int examWorkId)
    {
        // Sums MaxMark over the variant tasks that have an answer row in the work. sum skips null
        // MaxMark values, and COALESCE gives 0 when there are no rows.
        return _db.QueryFirstOrDefault<MarkInfo>(@"
            SELECT COALESCE(sum(vt.MaxMark), 0) AS MaxMark FROM ExamWorkAnswers a JOIN kim_VariantTasks vt ON vt.Id = a.VariantTaskId
             WHERE a.ExamWorkId = @examWorkId", new { examWorkId });
    }

    public IEnumerable<Characteristics> GetCharacteristics(int examWorkId)
    {
        // One row per task type, ordered by code. The inner join skips answer rows whose variant
        // task is missing.
        return _db.Query<Characteristics>($@"
            SELECT vt.TaskTypeCode, count(*) AS TasksCount, sum({Answered}) AS AnsweredCount
              FROM ExamWorkAnswers a JOIN kim_VariantTasks vt ON vt.Id = a.VariantTaskId
             WHERE a.ExamWorkId = @examWorkId GROUP BY vt.TaskTypeCode ORDER BY vt.TaskTypeCode", new { examWorkId });
    }

    /// <summary>
    /// Both counts go through CountTasks with a fixed column name, because a column name cannot be
    /// a query parameter.
    /// </summary>
    public int GetFileTasksCount(int examWorkId) => CountTasks("IsFile", examWorkId);

    public int GetVoiceTasksCount(int examWorkId) => CountTasks("IsVoice", examWorkId);

    private int CountTasks(string flag, int examWorkId)
    {
        // The flag name is spliced into the SQL text. Only answer rows whose variant task has that
        // column equal to 1 are counted.
        return _db.QueryFirstOrDefault<int>($@"
            SELECT count(*) FROM ExamWorkAnswers a JOIN kim_VariantTasks vt ON vt.Id = a.VariantTaskId
             WHERE a.ExamWorkId = @examWorkId AND vt.{flag} = 1", new { examWorkId });
    }

    /// <summary>
    /// Участник не отмечен неявившимся ни в работе (статус 12), ни на подготовленном экзамене
    /// </summary>
    public bool WasParticipantPresent(int examWorkId)
    {
        // Both conditions must hold for true. No matching work or prepared exam gives false, the
        // default of bool.
        return _db.QueryFirstOrDefault<bool>(@"
            SELECT w.Status <> 12 AND e.ParticipantAbsent = 0 FROM ExamWorks w JOIN koge_PPEExams e ON e.Id = w.PreparedExamId
             WHERE w.Id = @examWorkId", new { examWorkId });
    }

    /// <summary>
    /// Ответы работы по порядку заданий: «номер:ответ» через «;»
    /// </summary>
    public string GetDataForCheckSum(int examWorkId)
    {
        // Ordering by task number keeps the string stable whatever the row order. A null answer
        // becomes empty text: task 1 answered A and task 2 unanswered give "1:A;2:".
        var answers = _db.Query<string>(@"
            SELECT vt.Number || ':' || COALESCE(a.Answer, '') FROM ExamWorkAnswers a JOIN kim_VariantTasks vt ON vt.Id = a.VariantTaskId
             WHERE a.ExamWorkId = @examWorkId ORDER BY vt.Number", new { examWorkId });
        // No answer rows give an empty string.
        return string.Join(";", answers);
    }

    public void SaveCheckSum(int examWorkId, string checkSum)
    {
        // Overwrites any checksum already stored for the work.
        _db.Execute("UPDATE ExamWorks SET CheckSum = @checkSum WHERE Id = @examWorkId", new { examWorkId, checkSum });
    }

    /// <summary>
    /// Результат можно менять, пока работа завершена, а результат экзамена ещё не сохранён (статус экзамена до 8)
    /// </summary>
    public bool EnableChangePublish(int examWorkId)
    {
        // A null prepared-exam status counts as 0 and so allows changes. No matching row gives
        // false.
        return _db.QueryFirstOrDefault<bool>(@"
            SELECT w.Status >= 10 AND COALESCE(e.StatusId, 0) < 8 FROM ExamWorks w JOIN koge_PPEExams e ON e.Id = w.PreparedExamId
             WHERE w.Id = @examWorkId", new { examWorkId });
    }

    /// <summary>
    /// Удаление с экзамена: 1 — за нарушение, 2 — по уважительной причине
    /// </summary>
    public void SaveRemoveFromExamBadCause(int examWorkId) => SetWork("RemovedFromExam", 1, examWorkId);

    /// <summary>
    /// Writes into the same column as the bad-cause variant, so the last call wins.
    /// </summary>
    public void SaveRemoveFromExamGoodCause(int examWorkId) => SetWork("RemovedFromExam", 2, examWorkId);

    public void SaveFirstPartFinished(int preparedExamId)
    {
        // Sets the flag on the prepared exam itself, keyed by the prepared exam's Id rather than a
        // work's.
        _db.Execute("UPDATE koge_PPEExams SET FirstPartFinished = 1 WHERE Id = @preparedExamId", new { preparedExamId });
    }

    /// <summary>
    /// Returns the same result as GetExamResultExportFileNameInfo, which it calls.
    /// </summary>
    public ExamResultExportFileName GetExamResultExportFileName(int examWorkId) => GetExamResultExportFileNameInfo(examWorkId);

    /// <summary>
    /// Код ППЭ, дата, код предмета, аудитория и место работы — части имени файла результата
    /// </summary>
    public ExamResultExportFileName GetExamResultExportFileNameInfo(int examWorkId)
    {
        // The place and auditorium are left-joined through the work's participant test. Without a
        // seat row, PlaceRowNum, PlaceColNum and AuditoriumCode are null, while the station code,
        // date and subject still come back. The auditorium code is returned as text.
        return _db.QueryFirstOrDefault<ExamResultExportFileName>(@"
            SELECT ppe.Code AS PpeCode, s.Date AS ExamDate, s.SubjectCode, CAST(a.Code AS TEXT) AS AuditoriumCode, p.PlaceRowNum, p.PlaceColNum
              FROM ExamWorks w
              JOIN koge_PPEExams e ON e.Id = w.PreparedExamId
              JOIN koge_PPE ppe ON ppe.Id = e.PPEID
              JOIN sh_ExamShedule s ON s.Id = e.ExamSheduleID
              LEFT JOIN koge_ParticipantsExamPlaces p ON p.PPEExamsID = e.Id AND p.ParticipantTestID = w.ParticipantTestId
              LEFT JOIN koge_Auditoriums a ON a.Id = p.AuditoriumID
             WHERE w.Id = @examWorkId", new { examWorkId });
    }

    public void RemoveVoiceAnswersActiveExam(int examWorkId)
    {
        // Clears the answer, the file link and the status of every answer of the work whose
        // variant task is a voice task, and stamps Changed with the current UTC time.
        _db.Execute(@"
            UPDATE ExamWorkAnswers SET Answer = NULL, FileId = NULL, Status = 0, Changed = @now
             WHERE ExamWorkId = @examWorkId AND VariantTaskId IN (SELECT Id FROM kim_VariantTasks WHERE IsVoice = 1)",
            new { examWorkId, now = DateTime.UtcNow });
    }

    public void SetFirstPartToBeNotPassed(int examWorkId)
    {
        // The flag lives on the prepared exam row, so resetting it through one work resets it for
        // every work on that prepared exam.
        _db.Execute("UPDATE koge_PPEExams SET FirstPartFinished = 0 WHERE Id = (SELECT PreparedExamId FROM ExamWorks WHERE Id = @examWorkId)",
            new { examWorkId });
    }

    public void ConfirmBlanksAndLabComplect(int examWorkId, bool blanksConfirmed, bool noLabComplectConfirmed)
    {
        // Writes both flags in one statement; false clears a flag.
        _db.Execute(@"UPDATE ExamWorks SET BlanksConfirmed = @blanksConfirmed, NoLabComplectConfirmed = @noLabComplectConfirmed
             WHERE Id = @examWorkId", new { examWorkId, blanksConfirmed, noLabComplectConfirmed });
    }

    public void SetIsVoicePartDismissed(int examWorkId, bool isVoicePartDismissed) => SetWork("IsVoicePartDismissed", isVoicePartDismissed, examWorkId);

    private void SetWork(string column, object value, int examWorkId)
    {
        // The column name is spliced into the SQL text while the value stays a parameter; the
        // callers here pass only fixed names.
        _db.Execute($"UPDATE ExamWorks SET {column} = @value WHERE Id = @examWorkId", new { value, examWorkId });
    }
}
