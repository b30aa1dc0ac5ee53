/*
 * Packs one work's result into a zip held in memory. The answers from the export repository go in
 * as answers.json, and every answer file found by its id goes under files/. All entries are
 * encrypted with WinZip AES-256 under Global.FilePass.
 */
using Ionic.Zip;
using Newtonsoft.Json;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

namespace WELSAREX.Web.SelfHosted.Services
{
    /// <summary>
    /// Архив результата работы, защищённый паролем <see cref="Global.FilePass"/>: answers.json с ответами и файлы ответов
    /// в папке files
    /// </summary>
    public class ResultExtractor : IResultExtractor
    {
        private readonly IKogeDataExportRepository _kogeDataExportRepository;
        private readonly IKimFilesRepository _kimFilesRepository;

        public ResultExtractor(IKogeDataExportRepository kogeDataExportRepository, IKimFilesRepository kimFilesRepository)
        {
            _kogeDataExportRepository = kogeDataExportRepository;
            _kimFilesRepository = kimFilesRepository;
        }

        public byte[] GetResultData(int examWorkId)
        {
            var answers = _kogeDataExportRepository.GetExamAnswers(examWorkId);
            // Password and encryption are set before any AddEntry, because DotNetZip gives each
            // entry the settings in force when it is added.
            using var zip = new ZipFile { Password = Global.FilePass, Encryption = EncryptionAlgorithm.WinZipAes256 };
            zip.AddEntry("answers.json", JsonConvert.SerializeObject(answers));
            foreach (var fileId in answers.Answers.Where(x => x.FileId.HasValue).Select(x => x.FileId.Value))
            {
                var file = _kimFilesRepository.GetFile(fileId);
                // An id with no stored file is skipped, and the archive is still built.
                if (file != null)
                    zip.AddEntry($"files/{file.Id}_{file.Name}", file.Data);
            }

            using var ms = new MemoryStream();
            zip.Save(ms);
            return ms.ToArray();
        }
    }
}
