/*
 * Reads one exam work from ExamWorks by its Id, together with its blank list, timer values and
 * single columns. GetTimeTill and GetUsesKeyboard reuse the ExamSql schedule and test-settings
 * fragments, which supply the aliases w, e and ts that their SQL refers to. Every method is one
 * stateless query through the shared IDatabase.
 */
using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Dal.SelfHosted.Models;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

namespace WELSAREX.Dal.SelfHosted.Repositories.Implementations;

public class ExamWorkRepository : IExamWorkRepository
{
    private readonly IDatabase _db;

    public ExamWorkRepository(IDatabase db)
    {
        _db = db;
    }

    public IEnumerable<Blank> GetBlanks(int examWorkId)
    {
        // Ordering by the row Id returns the blanks in the same order on every call.
        return _db.Query<Blank>("SELECT BlankTypeId, BlankNumber, FileId FROM ExamWorkBlanks WHERE ExamWorkId = @examWorkId ORDER BY Id",
            new { examWorkId });
    }

    /// <summary>
    /// Конец работы: начало экзамена плюс длительность теста и добавка работы; null, пока экзамен не начат
    /// </summary>
    public DateTime? GetTimeTill(int examWorkId)
    {
        // A missing ts row adds 0 minutes. With ExamStarted 09:00, ts.Duration 235 and w.Duration
        // 15, the modifier is '+250 minutes', giving 13:10. A NULL ExamStarted makes datetime()
        // return NULL.
        return _db.QueryFirstOrDefault<DateTime?>($@"
            SELECT datetime(e.ExamStarted, '+' || (COALESCE(ts.Duration, 0) + w.Duration) || ' minutes')
              FROM {ExamSql.WorkSchedule} {ExamSql.TestSettingsOfSchedule}
             WHERE w.Id = @examWorkId", new { examWorkId });
    }

    public int? GetRemainingTime(int examWorkId)
    {
        return _db.QueryFirstOrDefault<int?>("SELECT RemainingSeconds FROM ExamDurations WHERE ExamWorkId = @examWorkId", new { examWorkId });
    }

    public string GetComplectName(int examWorkId) => Work<string>("ComplectName", examWorkId);

    public bool GetBlanksConfirmed(int examWorkId) => Work<bool>("BlanksConfirmed", examWorkId);

    public bool GetNoLabComplectConfirmed(int examWorkId) => Work<bool>("NoLabComplectConfirmed", examWorkId);

    public bool GetUsesKeyboard(int examWorkId)
    {
        return _db.QueryFirstOrDefault<bool?>($@"
            SELECT ts.UsesKeyboard FROM {ExamSql.WorkSchedule} {ExamSql.TestSettingsOfSchedule}
             WHERE w.Id = @examWorkId", new { examWorkId }) ?? false;
    }

    /// <summary>
    /// The column name is put into the SQL text while the Id is bound as a parameter; every caller
    /// here passes a fixed ExamWorks column.
    /// </summary>
    private T Work<T>(string column, int examWorkId)
    {
        return _db.QueryFirstOrDefault<T>($"SELECT {column} FROM ExamWorks WHERE Id = @examWorkId", new { examWorkId });
    }
}
