/*
 * Serves bundled script and style files and renders stored HTML templates for display. Html loads
 * a template together with its group number. ProcessHtmlTemplate then removes target="_blank",
 * rewrites file links, and fills two bracketed placeholders with the number held in the memory
 * cache. Each rewritten anchor gets an onclick that fetches a FilesController route, so the
 * desktop host rather than the browser saves the file. Zip links go to the folder-extraction
 * action and all other links to the save-dialog download.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using Path = System.IO.Path;
using Microsoft.AspNetCore.Hosting;
using WELSAREX.Web.SelfHosted.Helpers.CacheService;
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using WELSAREX.Dal.SelfHosted.Models;

namespace WELSAREX.Web.SelfHosted.Api
{
    public class KimTemplateController : Controller
    {
        private readonly IKimTemplateRepository _kimTemplateRepository;
        private readonly IWebHostEnvironment _environment;
        private readonly IMemoryCacheService _memoryCacheService;

        public KimTemplateController(IWebHostEnvironment environment,
                                     IMemoryCacheService memoryCacheService,
                                     IKimTemplateRepository kimTemplateRepository)
        {
            _kimTemplateRepository = kimTemplateRepository;
            _environment = environment;
            _memoryCacheService = memoryCacheService;
        }

        /// <summary>
        /// if we add the path to the app we should use this controller action
        /// </summary>
        /// <returns></returns>
        [HttpGet("/bundles/{type}/{filename}")]
        public IActionResult GetFile(string type, string filename, string v)
        {
            // Both paths are made absolute and the root ends with a separator, so the StartsWith
            // check rejects anything that resolves outside bundles. For example, filename ../../x
            // resolves above the root, and a sibling folder such as bundlesX also fails; both get
            // 404.
            var bundlesPath = Path.GetFullPath(Path.Combine(_environment.WebRootPath, "bundles")) + Path.DirectorySeparatorChar;
            var filePath = Path.GetFullPath(Path.Combine(bundlesPath, type, filename + "." + type));
            if (filePath.StartsWith(bundlesPath) && System.IO.File.Exists(filePath))
            {
                // type doubles as the extension: css is sent as text/css, and anything else as
                // text/javascript.
                return PhysicalFile(filePath, type == "css" ? "text/css" : "text/javascript");
            }
            return NotFound();
        }

        [Route("api/kimtemplate/{id:int}")]
        [HttpGet]
        public ActionResult Html(int id)
        {
            var templateWithParents = _kimTemplateRepository.GetHtmlTemplate(id);
            if (templateWithParents == null)
            {
                return NotFound();
            }

            ProcessHtmlTemplate(templateWithParents);

            return Content(templateWithParents.Html, "text/html", System.Text.Encoding.UTF8);
        }

        private void ProcessHtmlTemplate(HtmlTemplateDto template)
        {
            template.Html = CheckAndReplaceHref(template.Html);
            ReplaceKimAndAnswerInKimNumber(template);
        }

        private string CheckAndReplaceHref(string html)
        {
            // Removing target="_blank" keeps links in the current window; UpdateHref runs only
            // when the relative file-link prefix is present, so absolute links are left as they
            // are.
            var newHtml = html.Replace("target=\"_blank\"", "");
            if (newHtml.Contains("<a href=\"../../api/files/"))
            {
                newHtml = UpdateHref(newHtml);
            }

            return newHtml;
        }

        private void ReplaceKimAndAnswerInKimNumber(HtmlTemplateDto template)
        {
            // With number 123 and NumberInGroup 4, the file-name placeholder becomes 123_4.
            var kimNumber = _memoryCacheService.GetKimNumber();
            template.Html = template.Html.Replace("[номер_КИМ]", kimNumber);
            template.Html = template.Html.Replace("[наименование_файла]", kimNumber + "_" + template.NumberInGroup);
        }

        private string UpdateHref(string htmlContent)
        {
            // The zip pass must run first. Afterwards a zip href ends in /title/ext, which the
            // download pattern no longer matches because it needs /ext right after the id and
            // extension, so zip links are not rewritten a second time.
            string zipPattern = @"<a\s+href=""(../../api/files/(\d+)\.zip)/ext""\s+title=""([^""]+)"">(.*?)</a>";
            string downloadPattern = @"<a\s+href=""(../../api/files/(\d+)(?:\.\w+)?)/ext""\s+title=""([^""]+)"">(.*?)</a>";

            htmlContent = Regex.Replace(htmlContent, zipPattern, (match) =>
            {
                string fileId = match.Groups[2].Value;
                string titleDecoded = HttpUtility.HtmlDecode(match.Groups[3].Value);
                // The title is HTML-decoded first so that &quot; becomes a quote; if it contains a
                // quoted part, only that part is kept, so Archive "Lab1" gives Lab1.
                string titleSubstring = Regex.Match(titleDecoded, "\"([^\"]+)\"").Success
                    ? Regex.Match(titleDecoded, "\"([^\"]+)\"").Groups[1].Value
                    : titleDecoded;

                // Single quotes are escaped because the title sits inside the single-quoted fetch
                // URL; the href keeps the unescaped title.
                string escapedTitle = titleSubstring.Replace("'", "\\'");

                // preventDefault stops navigation; the fetch only triggers the server action, and
                // its response and errors are ignored.
                string onClick = $"onclick=\"event.preventDefault(); fetch('{match.Groups[1].Value}/{escapedTitle}/ext').then(response => {{" +
                                 $" }}).catch(error => {{" +
                                 $"  }});\"";

                // With that title, ../../api/files/12.zip/ext becomes
                // ../../api/files/12.zip/Lab1/ext, the two-parameter GetByFileExtension route that
                // extracts the archive.
                return $"<a href=\"{match.Groups[1].Value}/{titleSubstring}/ext\" title=\"{match.Groups[3].Value}\" {onClick}>{match.Groups[4].Value}</a>";
            });

            htmlContent = Regex.Replace(htmlContent, downloadPattern, (match) =>
            {
                // Other files, with or without an extension, go to the download route, such as
                // ../../api/files/7.pdf/download, which opens a save dialog.
                string hrefDownload = match.Groups[1].Value + "/download";
                string onClick = $"onclick=\"event.preventDefault(); fetch('{hrefDownload}').then(response => {{" +
                                 $" }}).catch(error => {{" +
                                 $"  }});\"";

                return $"<a href=\"{hrefDownload}\" title=\"{match.Groups[3].Value}\" {onClick}>{match.Groups[4].Value}</a>";
            });

            return htmlContent;
        }
    }
}
