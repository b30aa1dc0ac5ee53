/*
 * Stores and reads attachment files in kim_Files, linked to a KIM text through HtmlTextId.
 * SaveFile buffers the incoming stream into a byte array for the Data column and returns the new
 * Id. The listing and the prepared-exam lookup leave Data out, so they read only file metadata.
 */
using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Models.SelfHosted;

namespace WELSAREX.Dal.SelfHosted.Repositories.Implementations;

public class KimFilesRepository : IKimFilesRepository
{
    private readonly IDatabase _db;

    public KimFilesRepository(IDatabase db)
    {
        _db = db;
    }

    public KimFile GetFile(int id)
    {
        return _db.QueryFirstOrDefault<KimFile>("SELECT Id, FileName AS Name, MimeType, Checksum, Data FROM kim_Files WHERE Id = @id", new { id });
    }

    /// <summary>
    /// Сохраняет файл; typeId — вид связи файла. Возвращает Id нового файла.
    /// </summary>
    public int SaveFile(int? htmlTextId, string fileName, int fileSize, string mimeType, Stream data, int? typeId)
    {
        // The stream is read from its current position to its end; fileSize is stored as given and
        // is not checked against the bytes read.
        using var ms = new MemoryStream();
        data.CopyTo(ms);
        return _db.QueryFirstOrDefault<int>(@"
            INSERT INTO kim_Files (FileName, MimeType, FileSize, LinkTypeId, CreateDate, Data, HtmlTextId)
            VALUES (@fileName, @mimeType, @fileSize, @typeId, @now, @data, @htmlTextId) RETURNING Id",
            new { htmlTextId, fileName, fileSize, mimeType, typeId, now = DateTime.Now, data = ms.ToArray() });
    }

    public IEnumerable<KimFile> GetFileInfoByHtmlTextId(int htmlTextId)
    {
        // Data is not selected, so listing the files of a text loads no file content.
        return _db.Query<KimFile>("SELECT Id, FileName AS Name, MimeType, Checksum FROM kim_Files WHERE HtmlTextId = @htmlTextId ORDER BY Id",
            new { htmlTextId });
    }

    public void DeleteFile(int id)
    {
        _db.Execute("DELETE FROM kim_Files WHERE Id = @id", new { id });
    }

    public KimFile GetKimFileWithoutDataForPreparedExam()
    {
        // A first query fetches the prepared exam Id, which is bound as examId for the second
        // query.
        return _db.QueryFirstOrDefault<KimFile>(ExamSql.KimFileWithoutData,
            new { examId = _db.QueryFirstOrDefault<int>(ExamSql.PreparedExamId) });
    }
}
