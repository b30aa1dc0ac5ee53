/*
 * Declares storage of KIM files. It covers fetching by Id or owning HTML text, saving a data
 * stream that returns the new Id, deleting, and finding the prepared exam's file without its data.
 */
using WELSAREX.Models.SelfHosted;

namespace WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

/// <summary>
/// Файлы КИМ
/// </summary>
public interface IKimFilesRepository
{
    KimFile GetFile(int id);
    int SaveFile(int? htmlTextId, string fileName, int fileSize, string mimeType, Stream data, int? typeId);
    IEnumerable<KimFile> GetFileInfoByHtmlTextId(int htmlTextId);
    void DeleteFile(int id);
    KimFile GetKimFileWithoutDataForPreparedExam();
}
