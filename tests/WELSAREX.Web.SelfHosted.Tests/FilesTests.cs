/*
 * Tests the file endpoints of a running station. They cover uploading and reading back stored
 * files, partial reads through HTTP Range requests, KIM template HTML built from the imported
 * specification, and files saved or unpacked through the save dialogs. A final test covers the
 * bundled test sound and script bundles. Every test starts its own station and checks results
 * through responses, the database and the station folder.
 */
using System.Net;
using System.Net.Http.Headers;
using ElectronSharp.API;
using Xunit;

namespace WELSAREX.Web.SelfHosted.Tests;

public class FilesTests
{
    private const string F = "api/files/";

    /// <summary>
    /// Sends a GET with a Range header. A null bound leaves that end of the range open, so (7,
    /// null) asks for byte 7 onward.
    /// </summary>
    private static async Task<HttpResponseMessage> GetRange(StationHost station, string url, long? from, long? to)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Range = new RangeHeaderValue(from, to);
        return await station.Client.SendAsync(request);
    }

    [Fact]
    public async Task UploadedFilesReadBackByteForByteUntilDeleted()
    {
        await using var station = await StationHost.StartAsync();
        var text = "hello, station"u8.ToArray();
        var png = new byte[] { 137, 80, 78, 71, 1, 2, 3 };

        // The number in the upload route is stored as the file's LinkTypeId, and the body returned
        // is the new file id.
        var textId = await (await station.UploadAsync(F + "upload/5", text, "a.txt")).Content.ReadAsStringAsync();
        var location = await (await station.UploadAsync(F + "upload_url", png, "b.png", "image/png")).Content.ReadAsStringAsync();
        // upload_url answers with a string of the form {location:'/api/files/ID'}. The last path
        // segment still carries the closing quote and brace, so trimming them leaves only the id;
        // for example "7'}" becomes "7".
        var pngId = location.Split('/')[^1].TrimEnd('\'', '}');
        Assert.Equal($"{{location:'/api/files/{pngId}'}}", location);

        var textResponse = await station.Client.GetAsync(F + textId);
        Assert.Equal(text, await textResponse.Content.ReadAsByteArrayAsync());
        // Reading by bare id serves the file as an attachment, while the name.ext/ext route serves
        // it inline; the kim/ prefix serves the same bytes.
        Assert.Equal("attachment", textResponse.Content.Headers.ContentDisposition.DispositionType);
        Assert.Equal(5L, station.Sql("SELECT LinkTypeId FROM kim_Files WHERE Id = @textId", new { textId }));
        var pngResponse = await station.Client.GetAsync($"{F}{pngId}.png/ext");
        Assert.Equal(png, await pngResponse.Content.ReadAsByteArrayAsync());
        Assert.Equal("inline", pngResponse.Content.Headers.ContentDisposition.DispositionType);
        Assert.Equal(png, await station.Client.GetByteArrayAsync($"kim/{F}{pngId}.png/ext"));

        await station.Client.DeleteAsync($"{F}delete/{textId}");
        // A deleted file and an id that never existed both return 404.
        Assert.Equal(HttpStatusCode.NotFound, (await station.Client.GetAsync(F + textId)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await station.Client.GetAsync(F + "9999")).StatusCode);
    }

    [Fact]
    public async Task RangeRequestsAnswerPartOfTheFile()
    {
        await using var station = await StationHost.StartAsync();
        var data = "0123456789"u8.ToArray();
        var id = await (await station.UploadAsync(F + "upload/1", data, "digits.txt")).Content.ReadAsStringAsync();

        var whole = await station.Client.GetAsync(F + id);
        Assert.Equal(HttpStatusCode.OK, whole.StatusCode);
        // A full GET without a Range header still answers 200 and carries a Content-Range covering
        // every byte, 0 to 9 of 10.
        Assert.Equal("bytes 0-9/10", whole.Content.Headers.ContentRange.ToString());

        // Both ends of a byte range are inclusive, so 2 to 5 returns four bytes, "2345".
        var part = await GetRange(station, F + id, 2, 5);
        Assert.Equal(HttpStatusCode.PartialContent, part.StatusCode);
        Assert.Equal("2345", await part.Content.ReadAsStringAsync());
        Assert.Equal("bytes 2-5/10", part.Content.Headers.ContentRange.ToString());

        var tail = await GetRange(station, F + id, 7, null);
        Assert.Equal(HttpStatusCode.PartialContent, tail.StatusCode);
        Assert.Equal("789", await tail.Content.ReadAsStringAsync());

        // an open range from the start answers the first half
        var head = await GetRange(station, F + id, 0, null);
        Assert.Equal(HttpStatusCode.PartialContent, head.StatusCode);
        Assert.Equal("012345", await head.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task TemplatesAndTextsComeFromTheImportedSpecification()
    {
        await using var station = await StationHost.StartAsync();
        var examId = await station.PrepareExamAsync();
        await station.SeatAsync(examId, "p1");

        var html = await station.Client.GetStringAsync("api/kimtemplate/101");
        // The template starts with the KIM number and the task text. Its links are rewritten to
        // relative ../../api/files/ addresses with an onclick that stops normal navigation and
        // fetches the file. No link keeps target="_blank", and quotes inside titles are
        // HTML-escaped.
        Assert.StartsWith("<div>КИМ 1000017</div><p>Задание 1000017_2 ", html);
        Assert.DoesNotContain("target=\"_blank\"", html);
        Assert.Contains("<a href=\"../../api/files/500.zip/data/ext\" title=\"Архив &quot;data&quot;\" onclick=\"event.preventDefault(); " +
            "fetch('../../api/files/500.zip/data/ext')", html);
        Assert.Contains("<a href=\"../../api/files/501.pdf/download\" title=\"Документ\" onclick=", html);
        Assert.Equal(HttpStatusCode.NotFound, (await station.Client.GetAsync("api/kimtemplate/999")).StatusCode);

        var text = await station.Client.GetAsync(F + "text/102");
        // The text is returned as stored, with its bracketed placeholder left unreplaced, and the
        // download name is built from the text id.
        Assert.Equal("<p>Скажите [номер_КИМ]</p>", await text.Content.ReadAsStringAsync());
        Assert.Equal("text102.txt", text.Content.Headers.ContentDisposition.FileName);
        Assert.Equal(HttpStatusCode.NotFound, (await station.Client.GetAsync(F + "text/999")).StatusCode);

        var files = await station.GetJsonAsync<System.Text.Json.JsonElement>(F + "byhtmltextid/101");
        // The files linked to html text 101 are listed by name in the order shown.
        Assert.Equal(new[] { "data.zip", "doc.pdf" }, files.EnumerateArray().Select(f => f.GetProperty("Name").GetString()));
    }

    [Fact]
    public async Task FilesAreSavedAndZipsUnpackedThroughTheDialogs()
    {
        await using var station = await StationHost.StartAsync();
        await station.PrepareExamAsync();
        var folder = Path.Combine(station.Folder, "dialog");
        Directory.CreateDirectory(folder);

        // Without the dialog folder variable, both requests still answer 200 but write nothing
        // into the folder.
        Assert.Equal(HttpStatusCode.OK, (await station.Client.GetAsync(F + "501.pdf/download")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await station.Client.GetAsync(F + "500.zip/data/ext")).StatusCode);
        Assert.Empty(Directory.GetFileSystemEntries(folder));

        // The environment variable is process-wide, so it is cleared in finally; otherwise later
        // tests would also write into this folder.
        Environment.SetEnvironmentVariable(Dialog.FolderVariable, folder);
        try
        {
            await station.Client.GetAsync(F + "501.pdf/download");
            await station.Client.GetAsync(F + "500.zip/data/ext");
        }
        finally
        {
            Environment.SetEnvironmentVariable(Dialog.FolderVariable, null);
        }

        // The PDF is saved under its file name. The zip is unpacked into one new subfolder whose
        // name begins with "Сохраненные файлы " and which holds only the archive's single file.
        Assert.Equal("%PDF-1.4 doc", File.ReadAllText(Path.Combine(folder, "doc.pdf")));
        var unpacked = Directory.GetDirectories(folder).Single();
        Assert.StartsWith("Сохраненные файлы ", Path.GetFileName(unpacked));
        Assert.Equal("data", File.ReadAllText(Path.Combine(unpacked, "readme.txt")));
        Assert.Single(Directory.GetFiles(unpacked));
    }

    [Fact]
    public async Task TestSoundAndBundlesAreServed()
    {
        await using var station = await StationHost.StartAsync();

        var sound = await station.Client.GetAsync(F + "testaudio");
        Assert.Equal("audio/ogg", sound.Content.Headers.ContentType.MediaType);
        // An Ogg stream always begins with the four bytes "OggS", so this checks the content as
        // well as the media type.
        Assert.Equal("OggS"u8.ToArray(), (await sound.Content.ReadAsByteArrayAsync())[..4]);

        Directory.CreateDirectory(Path.Combine(station.Folder, "wwwroot", "bundles", "js"));
        File.WriteAllText(Path.Combine(station.Folder, "wwwroot", "bundles", "js", "app.js"), "var a = 1;");
        // bundles/js/app is served from wwwroot/bundles/js/app.js as JavaScript; the query string
        // does not affect which file is served, and a missing bundle gives 404.
        var bundle = await station.Client.GetAsync("bundles/js/app?v=1");
        Assert.Equal("var a = 1;", await bundle.Content.ReadAsStringAsync());
        Assert.Equal("text/javascript", bundle.Content.Headers.ContentType.MediaType);
        Assert.Equal(HttpStatusCode.NotFound, (await station.Client.GetAsync("bundles/css/none")).StatusCode);
    }
}
