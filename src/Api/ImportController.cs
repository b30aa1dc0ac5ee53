using Ionic.Zip;
using Microsoft.AspNetCore.Mvc;
using WELSAREX.Web.SelfHosted.Services;
using WELSAREX.Web.SelfHosted.Services.Act;
using WELSAREX.Web.SelfHosted.Services.DataUploader;

namespace WELSAREX.Web.SelfHosted.Api
{
    /// <summary>
    /// Загрузка на станцию архивов рассадки, КИМ и спецификации, акт выдачи КИМ
    /// </summary>
    [Route("api/import")]
    public class ImportController : Controller
    {
        private readonly IKogeDataUploaderFactory _kogeDataUploaderFactory;
        private readonly ISpecificationImporter _specificationImporter;

        public ImportController(IKogeDataUploaderFactory kogeDataUploaderFactory, ISpecificationImporter specificationImporter)
        {
            _kogeDataUploaderFactory = kogeDataUploaderFactory;
            _specificationImporter = specificationImporter;
        }

        /// <summary>
        /// Архив рассадки
        /// </summary>
        [Route("seating")]
        [HttpPost]
        [DisableRequestSizeLimit]
        public IActionResult UploadSeating()
        {
            return Import(entries =>
            {
                using var uploader = _kogeDataUploaderFactory.Create(entries);
                uploader.ExamAlreayLoadedCheck();
                uploader.UploadParticipantsPlaces();
            });
        }

        /// <summary>
        /// Архив КИМ (metadata.xml и kim.zip) для подготовленного экзамена
        /// </summary>
        [Route("kim/{examId:int}")]
        [HttpPost]
        [DisableRequestSizeLimit]
        public IActionResult UploadKim(int examId)
        {
            return Import(entries =>
            {
                using var uploader = _kogeDataUploaderFactory.Create(entries);
                uploader.UploadKimFile(examId);
            });
        }

        /// <summary>
        /// Архив спецификации на дату экзамена
        /// </summary>
        [Route("specification")]
        [HttpPost]
        [DisableRequestSizeLimit]
        public IActionResult UploadSpecification(DateTime examDate)
        {
            return Import(entries => _specificationImporter.Run(entries, examDate));
        }

        /// <summary>
        /// Акт выдачи КИМ активного подготовленного экзамена
        /// </summary>
        [Route("act")]
        [HttpGet]
        public ActReport GetActReport()
        {
            return _specificationImporter.CreateReport();
        }

        /// <summary>
        /// Открывает первый загруженный файл как zip-архив и передаёт его записи загрузчику. Ошибки загрузчика
        /// (ApplicationException, ArgumentException) и негодный архив возвращаются с их текстом и статусом 400.
        /// </summary>
        private IActionResult Import(Action<ICollection<ZipEntry>> import)
        {
            var files = HttpContext.Request.Form.Files;
            if (files.Count == 0)
            {
                return BadRequest("Файл не загружен");
            }

            try
            {
                using var data = new MemoryStream();
                files[0].CopyTo(data);
                data.Position = 0;
                using var zip = ZipFile.Read(data);
                import(zip.Entries);
                return Ok();
            }
            catch (Exception e) when (e is ApplicationException || e is ArgumentException || e is ZipException)
            {
                LogService.Log.Error(e);
                return BadRequest(e.Message);
            }
        }
    }
}
