/*
 * Serves stored files over HTTP and, inside the desktop host, saves them to disk through Electron
 * dialogs. Reads by numeric id go through the files repository and then GetFileResult.
 * GetFileResult honours a single Range header, picks inline or attachment disposition from the
 * MIME type, and writes Content-Range and Content-Disposition onto the response before returning
 * the bytes. The idExt routes strip an extension, so links such as 12.pdf reach the same id
 * lookup. Uploads store the first posted form file and return its new id, while the remaining
 * actions list, delete or render template HTML as a text download.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Web.SelfHosted.Helpers;
using System.Web;
using System.Threading.Tasks;
using WELSAREX.Dal.SelfHosted.Helpers;
using WELSAREX.Models.SelfHosted;
using Path=System.IO.Path;
using ElectronSharp.API;
using WELSAREX.Web.SelfHosted.Services;
using ElectronSharp.API.Entities;
using System.Collections.Generic;
using System.IO.Compression;
using System.Text;

namespace WELSAREX.Web.SelfHosted.Api
{
    public class FilesController : Controller
    {
        private readonly IKimFilesRepository _kimFilesRepository;
        private readonly IKimTemplateRepository _kimTemplateRepository;
        /// <summary>
        /// These MIME types are matched exactly and case-sensitively against the stored type: a
        /// match is sent inline so the browser can show or play it, and every other type is sent as
        /// an attachment.
        /// </summary>
        private readonly List<string> InlineMimeTypes = new List<string> { "application/pdf", "image/jpeg", "image/png", "audio/ogg" };

        public FilesController(IKimFilesRepository kimFilesRepository, IKimTemplateRepository kimTemplateRepository)
        {
            _kimFilesRepository = kimFilesRepository;
            _kimTemplateRepository = kimTemplateRepository;
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("api/files/{id:int}")]
        public IActionResult GetFile(int id)
        {
            // A missing row gives 404; otherwise the whole stored byte array goes to
            // GetFileResult, so any range slicing happens in memory.
            var file = _kimFilesRepository.GetFile(id);
            if (file == null)
            {
                return new NotFoundResult();
            }

            return GetFileResult(file.Data, file.Name, file.MimeType);
        }

        /// <summary>
        /// Status, Content-Range and Content-Disposition are written straight onto Response as side
        /// effects; the returned FileContentResult carries only the possibly sliced bytes and the
        /// media type.
        /// </summary>
        private FileContentResult GetFileResult(byte[] content, string fileName, string mimeType = "application/octet-stream")
        {
            var bytesSize = content.Length;
            // Range ends are inclusive, so the last valid index is the length minus one.
            var endBytes = bytesSize - 1;
            var requestInfo = HttpContext.Request.GetTypedHeaders();
            var rangeHeader = requestInfo.Range;
            ContentRangeHeaderValue contentRange;
            var isPartial = false;

            //not full content from 0 to end
            if (rangeHeader != null)
            {
                // Single throws unless the header holds exactly one range, so a request for
                // several ranges is not served.
                var byteRange = rangeHeader.Ranges.Single();
                // a range without a start asks for the file's last To bytes; an end past the file stops at its last byte
                var startBytes = byteRange.From ?? Math.Max(bytesSize - byteRange.To.Value, 0);
                // For a 1000-byte file, bytes=100-199 gives 100..199, bytes=100-5000 is clamped to
                // 100..999, and the suffix form bytes=-200 gives 800..999.
                var toByte = (startBytes == 0 && !byteRange.To.HasValue) ? bytesSize / 2 : byteRange.From.HasValue ? Math.Min(byteRange.To ?? endBytes, endBytes) : endBytes;

                var returnBytes = new byte[toByte - startBytes + 1];
                // When the computed range already spans the whole file, the bytes are sent
                // unsliced and the status stays 200, although Content-Range is still set.
                if (startBytes > 0 || toByte < endBytes)
                {
                    Array.Copy(content, startBytes, returnBytes, 0, returnBytes.Length);
                    content = returnBytes;
                    isPartial = true;
                }

                // Content-Range always reports the original total length, not the length of the
                // slice.
                contentRange = new ContentRangeHeaderValue(startBytes, toByte, bytesSize);
            }
            else
            {
                contentRange = new ContentRangeHeaderValue(0, endBytes, bytesSize);
            }

            // Determine response status code
            Response.StatusCode = (isPartial) ? StatusCodes.Status206PartialContent : StatusCodes.Status200OK;

            var mediaType = new MediaTypeHeaderValue(mimeType);
            // FileName holds the URL-encoded UTF-8 name for clients that read only the plain
            // parameter, while FileNameStar holds the raw name, which the header writes in its
            // encoded filename* form.
            var contentDisposition = new ContentDispositionHeaderValue(GetFileContentDisposition(mimeType))
            {
                FileName = HttpUtility.UrlEncode(fileName, System.Text.Encoding.UTF8),
                FileNameStar = fileName
            };

            Response.Headers[HeaderNames.ContentDisposition] = contentDisposition.ToString();
            Response.Headers[HeaderNames.ContentRange] = contentRange.ToString();

            // EnableRangeProcessing is left false on this result, so the slicing above is the only
            // range handling applied.
            return new FileContentResult(content, mediaType);
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("api/files/{idExt}/ext")]
        public async Task<IActionResult> GetByFileExtension(string idExt)
        {
            // Dropping the extension turns 12.pdf into 12; a non-numeric name makes
            // Convert.ToInt32 throw a FormatException.
            var id = Convert.ToInt32(Path.GetFileNameWithoutExtension(idExt));

            return GetFile(id);
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("api/files/{idExt}/download")]
        public async Task<IActionResult> DownloadByFileExtension(string idExt)
        {
            var id = Convert.ToInt32(Path.GetFileNameWithoutExtension(idExt));
            var file = _kimFilesRepository.GetFile(id);
            if (file == null)
            {
                return new NotFoundResult();
            }
            // The dialog is attached to the most recently created Electron window, so this action
            // needs the app to be running inside the Electron host.
            BrowserWindow window = Electron.WindowManager.BrowserWindows.Last();
            var windowsTitle = "Сохранить файл";
            var savePath = Electron.Dialog.ShowSaveDialogAsync(window, new SaveDialogOptions
            {
                Title = windowsTitle,
                DefaultPath = file.Name,
                ButtonLabel = "Сохранить",
                Properties = new[] { SaveDialogProperty.showOverwriteConfirmation }
            });
            // Called after the dialog has been requested but before it is awaited, with the same
            // title the dialog uses.
            ResourceHelper.UseWindowHelper(windowsTitle);
            var sendTo = await savePath;
            // An empty path means the user cancelled: nothing is written and 200 is still
            // returned.
            if (string.IsNullOrEmpty(sendTo))
            {
                return Ok();
            }
            var path = Path.GetDirectoryName(sendTo);
            // Any existing file is overwritten; the dialog has already asked the user to confirm
            // that.
            global::System.IO.File.WriteAllBytes(sendTo, file.Data);

            // Opens the folder that contains the saved file, not the file itself.
            await Electron.Shell.OpenPathAsync(path);
            return Ok();
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("api/files/{idExt}/{fileName}/ext")]
        public async Task<IActionResult> GetByFileExtension(string idExt, string fileName)
        {
            var id = Convert.ToInt32(Path.GetFileNameWithoutExtension(idExt));
            BrowserWindow window = Electron.WindowManager.BrowserWindows.Last();
            var windowsTitle = "Выберите папку для сохранения";
            // The user picks a folder; the result is an array of chosen paths, and it is empty on
            // cancel.
            var savePath = Electron.Dialog.ShowOpenDialogAsync(window, new OpenDialogOptions
            {
                Title = windowsTitle,
                ButtonLabel = "Сохранить",
                Properties = new[] { OpenDialogProperty.openDirectory }
            });
            ResourceHelper.UseWindowHelper(windowsTitle);
            var result = await savePath;
            Console.WriteLine(result.Length);
            if (result.Length == 0)
            {
                return Ok();
            }
            // Each run extracts into a new subfolder named from month, day and time, for example
            // 0315 142530, so repeated saves land in separate folders.
            var path = Path.Combine(result[0], $"Сохраненные файлы {DateTime.Now:MMdd HHmmss}");
            Directory.CreateDirectory(path);
            var file = _kimFilesRepository.GetFile(id);
            if (file == null)
            {
                return new NotFoundResult();
            }
            GetFileResult(file.Data, file.Name, file.MimeType);
            // The stored bytes are treated as a zip archive; fileName only names the temporary
            // archive, and Path.GetFileName discards any directory part in it.
            var sendTo = Path.Combine(path, Path.GetFileName(fileName) + ".zip");
            // On .NET Core, GetEncoding can return an OEM code page only after the code-pages
            // provider has been registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            global::System.IO.File.WriteAllBytes(sendTo, file.Data);
            // Entry names without the UTF-8 flag are decoded with the current culture's OEM code
            // page. The archive is written to disk first because ExtractToDirectory reads from a
            // path, and it is deleted afterwards.
            ZipFile.ExtractToDirectory(sendTo, path, Encoding.GetEncoding(System.Globalization.CultureInfo.CurrentCulture.TextInfo.OEMCodePage));
            System.IO.File.Delete(sendTo);

            await Electron.Shell.OpenPathAsync(path);
            return Ok();
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("kim/api/files/{idExt}/ext")]
        public IActionResult GetByFileExtensionKim(string idExt)
        {
            // Same lookup as GetByFileExtension, reachable under the kim prefix.
            var id = Convert.ToInt32(Path.GetFileNameWithoutExtension(idExt));

            return GetFile(id);
        }
     
        private string GetFileContentDisposition(string mime)
        {
            if (InlineMimeTypes.Contains(mime))
            {
                return "inline";
            }

            return "attachment";
        }

        //========== ГОРЯЧЕЕ ==========

        [HttpPost]
        [DisableRequestSizeLimit]
        [Route("api/files/upload/{TypeId:int}")]
        public string UploadFiles(int? TypeId = -1)
        {
            // Reading Form parses the whole multipart body; DisableRequestSizeLimit lifts the
            // request body size limit for this action.
            var files = HttpContext.Request.Form.Files;
            int retId = 0;

            try
            {
                // Only the first posted file is stored; with no files the response is 0.
                if (files.Count > 0)
                {
                    var file = files[0];
                    string fileName = Path.GetFileName(file.FileName);
                    // A form field named filename overrides the uploaded file's own name.
                    if (HttpContext.Request.Form.Keys.Contains("filename"))
                    {
                        fileName = Convert.ToString(HttpContext.Request.Form["filename"]);
                    }
                    retId = _kimFilesRepository.SaveFile(null, fileName, (int)file.Length, file.ContentType, file.OpenReadStream(), TypeId);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return retId.ToString();
        }

        [HttpPost]
        [Route("api/files/upload_url")]
        public string UploadFilesUrl()
        {
            var files = HttpContext.Request.Form.Files;
            int retId = 0;
            try
            {
                if (files.Count > 0)
                {
                    var file = files[0];
                    // Unlike UploadFiles, the client's file name is kept exactly as sent and the
                    // type id is fixed at -1.
                    retId = _kimFilesRepository.SaveFile(null, file.FileName, (int)file.Length, file.ContentType, file.OpenReadStream(), -1);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // For id 5 the body is {location:'/api/files/5'}, an object literal with an unquoted
            // key and single quotes that points at GetFile.
            return $"{{location:'/api/files/{retId}'}}";
        }

        [HttpGet]
        [Route("api/files/byhtmltextid/{id:int}")]
        public IEnumerable<KimFile> GetFileInfoByHtmlTextId(int id)
        {
            try
            {
                // Any repository failure becomes a 400 response with a null body, and the
                // exception detail is not returned.
                IEnumerable<KimFile> retVal = _kimFilesRepository.GetFileInfoByHtmlTextId(id);
                Response.StatusCode = StatusCodes.Status200OK;
                return retVal;
            }
            catch (Exception)
            {
                Response.StatusCode = StatusCodes.Status400BadRequest;

                return null;
            }
        }

        [HttpDelete]
        [Route("api/files/delete/{id:int}")]
        public IActionResult DeleteFile(int id)
        {
            try
            {
                // A failure returns 400 with the exception message as the body.
                _kimFilesRepository.DeleteFile(id);

                return Ok();
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("api/files/text/{id:int}")]
        public IActionResult GetTextFile(int id)
        {
            var html = _kimTemplateRepository.GetHtml(id);
            if (html == null)
            {
                return NotFound();
            }

            // This prefix is put in front of the relative image-script paths in the text.
            var path = "https://content.example";
            //Пока решение такое. В тексте остались адреса IP/localhost и тег <img не поддерживает div перед src. FileController не парсит адреса API/Files.
            html = html.Replace("src=\"/Scripts/tinymce/plugins/tiny_mce_wiris/integration/showimage.aspx", string.Format("src=\"{0}/Scripts/tinymce/plugins/tiny_mce_wiris/integration/showimage.aspx", path));

            // Encoding.GetBytes writes no byte-order mark, so the download starts directly with
            // the HTML.
            var _bytefile = System.Text.Encoding.UTF8.GetBytes(html);

            // ASP.NET Core serialises an HttpResponseMessage as JSON and drops its content, so the text goes out as a file result.
            return File(_bytefile, "application/octet-stream", $"text{id}.txt");
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("api/files/testaudio")]
        public IActionResult TestAudioFile()
        {
            // A fixed bundled resource is served through GetFileResult, so players can seek with
            // Range requests; it goes out inline because audio/ogg is in the inline list.
            var filename = "koge_piano_mono2.ogg";
            var file = ResourceHelper.GetFile(filename);
            MemoryHelper.TrimUnmanagedMemory();

            return GetFileResult(file, filename, "audio/ogg");
        }
    }
}
