/*
 * Builds the export of one exam work: a header row with its KIM number and checksum, then its
 * answers ordered by task number.
 */
using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Models.SelfHosted;

namespace WELSAREX.Dal.SelfHosted.Repositories.Implementations;

public class KogeDataExportRepository : IKogeDataExportRepository
{
    private readonly IDatabase _db;

    public KogeDataExportRepository(IDatabase db)
    {
        _db = db;
    }

    public ExamAnswers GetExamAnswers(int examWorkId)
    {
        // The LEFT JOIN keeps the work even when it has no participant test row, leaving KimNumber
        // null.
        var examAnswers = _db.QueryFirstOrDefault<ExamAnswers>(@"
            SELECT w.Id AS ExamWorkId, t.KimNumber, w.CheckSum FROM ExamWorks w LEFT JOIN pl_ParticipantTests t ON t.Id = w.ParticipantTestId
             WHERE w.Id = @examWorkId", new { examWorkId });
        if (examAnswers != null)
        {
            // The inner join drops answers whose variant task is missing from kim_VariantTasks.
            examAnswers.Answers = _db.Query<ExamAnswer>(@"
                SELECT vt.Number, a.VariantTaskId, a.Answer, a.FileId FROM ExamWorkAnswers a JOIN kim_VariantTasks vt ON vt.Id = a.VariantTaskId
                 WHERE a.ExamWorkId = @examWorkId ORDER BY vt.Number", new { examWorkId });
        }
        return examAnswers;
    }
}
