/*
 * Replaces the KIM specification of one subject on one exam date in a single transaction. It
 * deletes the old variants, their tasks and the test settings, then upserts texts, files, variants
 * and tasks by the Ids in the model. It then writes one settings row and records the load. Items
 * is a mixed list, and OfType splits it into the rows for each table.
 */
using Dapper;
using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Models.SelfHosted;

namespace WELSAREX.Dal.SelfHosted.Repositories.Implementations;

public class SpecificationUploadRepository : ISpecificationUploadRepository
{
    private readonly IDatabase _db;

    public SpecificationUploadRepository(IDatabase db)
    {
        _db = db;
    }

    /// <summary>
    /// Сохраняет спецификацию предмета на дату экзамена в одной транзакции. Файлы и тексты КИМ хранятся под Id спецификации
    /// (на них ссылаются тексты заданий), варианты этого предмета и даты заменяются.
    /// </summary>
    public void Run(SpecificationModel model, DateTime examDate)
    {
        // Dates are compared as text, so this yyyy-MM-dd form must match the stored ExamDate for
        // the deletes and later lookups to find the rows.
        var day = examDate.ToString("yyyy-MM-dd");
        // A null Items list uploads nothing, but the method still clears the subject's variants
        // and settings and logs the load.
        var items = model.Items ?? Array.Empty<object>();
        _db.InTransaction((con, tx) =>
        {
            var scope = new { model.SubjectCode, day };
            // Tasks are deleted before variants because the task delete selects its VariantIds
            // from the variants that are still present.
            con.Execute(@"
                DELETE FROM kim_VariantTasks WHERE VariantId IN (SELECT Id FROM kim_Variants WHERE SubjectCode = @SubjectCode AND ExamDate = @day);
                DELETE FROM kim_Variants WHERE SubjectCode = @SubjectCode AND ExamDate = @day;
                DELETE FROM main_TestSettings WHERE SubjectCode = @SubjectCode AND ExamDate = @day;", scope, tx);

            // Texts and files are upserted by Id and never deleted here, so rows left from other
            // uploads stay. An Execute over a sequence runs once per item and does nothing for an
            // empty one.
            con.Execute(@"
                INSERT OR REPLACE INTO kim_HtmlXmlText (Id, ParentId, NumberInGroup, Html) VALUES (@Id, @ParentId, @NumberInGroup, @Html)",
                items.OfType<SpecificationModelKim_HtmlXmlText>(), tx);
            con.Execute(@"
                INSERT OR REPLACE INTO kim_Files (Id, FileName, MimeType, FileSize, CreateDate, Data, HtmlTextId)
                VALUES (@Id, @FileName, @MimeType, @FileSize, @CreateDate, @Data, @HtmlTextId)",
                items.OfType<SpecificationModelKim_Files>().Select(f => new
                {
                    f.Id, f.FileName, f.MimeType, FileSize = f.Data.Length, CreateDate = DateTime.Now, f.Data, f.HtmlTextId
                }), tx);
            // Variants are written with this subject and day, so the next upload's delete finds
            // them.
            con.Execute("INSERT OR REPLACE INTO kim_Variants (Id, SubjectCode, ExamDate, Name) VALUES (@Id, @SubjectCode, @day, @Name)",
                items.OfType<SpecificationModelVariant>().Select(v => new { v.Id, model.SubjectCode, day, v.Name }), tx);
            con.Execute(@"
                INSERT OR REPLACE INTO kim_VariantTasks (Id, VariantId, Number, HtmlTextId, TaskTypeCode, IsVoice, IsFile, TaskGroupId, NumberInGroup, KeyText, MaxMark)
                VALUES (@Id, @VariantId, @Number, @HtmlTextId, @TaskTypeCode, @IsVoice, @IsFile, @TaskGroupId, @NumberInGroup, @KeyText, @MaxMark)",
                items.OfType<SpecificationModelVariantTask>(), tx);
            // Take(1) keeps only the first settings item, giving one row per subject and date
            // after the delete above.
            con.Execute(@"
                INSERT INTO main_TestSettings (SubjectCode, ExamDate, Duration, AudioDuration, UsesKeyboard)
                VALUES (@SubjectCode, @day, @Duration, @AudioDuration, @UsesKeyboard)",
                items.OfType<SpecificationModelTestSettings>().Take(1).Select(s => new { model.SubjectCode, day, s.Duration, s.AudioDuration, s.UsesKeyboard }), tx);
            // This is a plain INSERT, so each upload adds a new record to koge_Specifications.
            con.Execute("INSERT INTO koge_Specifications (ExamDate, SubjectCode, LoadDate) VALUES (@day, @SubjectCode, @now)",
                new { model.SubjectCode, day, now = DateTime.Now }, tx);
        });
    }
}
