/*
 * Finds the test settings row for a subject and exam date. It reaches that pair either through an
 * exam work's schedule row s or through a main_SubjectTests row.
 */
using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Models.SelfHosted;

namespace WELSAREX.Dal.SelfHosted.Repositories.Implementations;

public class MainTestSettingsRepository : IMainTestSettingsRepository
{
    private readonly IDatabase _db;

    public MainTestSettingsRepository(IDatabase db)
    {
        _db = db;
    }

    public MainTestSettings GetByExamWorkId(int examWorkId)
    {
        // This is an inner join, so when there are no settings for that subject and date, no row
        // is returned.
        return _db.QueryFirstOrDefault<MainTestSettings>($@"
            SELECT ts.SubjectCode, ts.Duration, ts.AudioDuration, ts.UsesKeyboard FROM {ExamSql.WorkSchedule}
              JOIN main_TestSettings ts ON ts.SubjectCode = s.SubjectCode AND ts.ExamDate = s.ExamDate
             WHERE w.Id = @examWorkId", new { examWorkId });
    }

    public MainTestSettings GetBySubjectTestId(int subjectTestId)
    {
        // It selects the same columns as the lookup above, so both fill MainTestSettings in the
        // same way.
        return _db.QueryFirstOrDefault<MainTestSettings>(@"
            SELECT ts.SubjectCode, ts.Duration, ts.AudioDuration, ts.UsesKeyboard FROM main_SubjectTests st
              JOIN main_TestSettings ts ON ts.SubjectCode = st.SubjectCode AND ts.ExamDate = st.ExamDate
             WHERE st.Id = @subjectTestId", new { subjectTestId });
    }
}
