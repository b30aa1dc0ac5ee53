/*
 * Lists and reads the tasks of one exam work, starting from its ExamWorkAnswers rows. Each answer
 * is joined to its variant task and to that task's text, so only tasks with an answer row appear.
 * Both result lists share one query that leaves keys out unless asked for. GetTask adds the answer
 * file and the work status, which decides whether keys are flagged as hidden.
 */
using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Dal.SelfHosted.Models;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

namespace WELSAREX.Dal.SelfHosted.Repositories.Implementations;

public class TaskRepository : ITaskRepository
{
    /// <summary>
    /// Ответ a на задание варианта vt с текстом задания h
    /// </summary>
    private const string Answers = @"ExamWorkAnswers a
        JOIN kim_VariantTasks vt ON vt.Id = a.VariantTaskId
        LEFT JOIN kim_HtmlXmlText h ON h.Id = vt.HtmlTextId";

    private const string Answered = ExamSql.Answered;

    private readonly IDatabase _db;

    public TaskRepository(IDatabase db)
    {
        _db = db;
    }

    public List<TaskItemDto> GetExamResults(int examWorkId) => Tasks(examWorkId, false);

    /// <summary>
    /// Задания работы с ответами и ключами
    /// </summary>
    public IEnumerable<TaskItemDto> GetExamPreprofResults(int examWorkId) => Tasks(examWorkId, true);

    private List<TaskItemDto> Tasks(int examWorkId, bool withKeys)
    {
        // A task without text gets '' as QuestionText. When withKeys is false, the CASE yields
        // NULL, so GetExamResults never carries keys.
        return _db.Query<TaskItemDto>($@"
            SELECT vt.Id AS VariantTaskId, vt.Number, COALESCE(h.Html, '') AS QuestionText, a.Answer,
                   CASE WHEN @withKeys THEN vt.KeyText END AS KeyText, vt.NumberInGroup, {Answered} AS HasAnswer, vt.IsVoice, vt.TaskGroupId
              FROM {Answers} WHERE a.ExamWorkId = @examWorkId ORDER BY vt.Number", new { examWorkId, withKeys });
    }

    /// <summary>
    /// Задание работы с ответом и ключом; ключ скрыт, пока работа не завершена. Баллов и критериев на станции нет:
    /// работу проверяют после выгрузки.
    /// </summary>
    public TaskAnswer GetTask(int variantTaskId, int examWorkId, bool withClassifiers)
    {
        // If several rows match, only the first one is used.
        var rows = _db.Query<(int? HtmlTextId, string Html, string Answer, int? FileId, string FileName, string KeyText,
            int? MaxMark, long TaskTypeCode, long Status)>($@"
            SELECT vt.HtmlTextId, h.Html, a.Answer, a.FileId, f.FileName, vt.KeyText, vt.MaxMark, vt.TaskTypeCode, w.Status
              FROM {Answers}
              JOIN ExamWorks w ON w.Id = a.ExamWorkId
              LEFT JOIN kim_Files f ON f.Id = a.FileId
             WHERE a.ExamWorkId = @examWorkId AND a.VariantTaskId = @variantTaskId", new { variantTaskId, examWorkId });
        if (rows.Count == 0)
            return null;

        var row = rows[0];
        // A work status below 10 sets HideKeys; for example, status 12 from an absence close gives
        // false. The key is filled in either way, so callers must honour the flag. Classifiers is
        // null unless requested, while Criterias is always an empty array.
        return new TaskAnswer
        {
            HtmlTextId = row.HtmlTextId,
            HtmlText = row.Html,
            AnswerBlank = row.Answer,
            HideKeys = row.Status < 10,
            Key = new TaskKey { MaxMark = row.MaxMark, Details = new[] { new TaskKeyDetail { KeyNumber = 1, KeyText = row.KeyText } } },
            Details = new[] { new TaskAnswerDetail { AnswerNumber = 1, AnswerText = row.Answer, FileId = row.FileId, FileName = row.FileName } },
            Criterias = Array.Empty<TaskCriteria>(),
            Classifiers = withClassifiers ? new[] { new TaskClassifier { Name = "TaskTypeCode", Value = row.TaskTypeCode.ToString() } } : null
        };
    }
}
