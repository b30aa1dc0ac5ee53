/*
 * Tests the import endpoints that load a station: the seating archive, the KIM archive for an
 * exam, and the task specification. It also checks the act report built from what was imported.
 * Success is checked by counting and reading rows directly in the database. Failures must come
 * back as 400 with a readable message and must leave no partial data behind.
 */
using System.Net;
using System.Text.Json;
using Xunit;

namespace WELSAREX.Web.SelfHosted.Tests;

public class ImportTests
{
    [Fact]
    public async Task SeatingImportFillsPlanAndLoginsAndReloadReplacesIt()
    {
        await using var station = await StationHost.StartAsync();

        // Importing the same seating twice before any exam is prepared leaves the same row counts,
        // so a reload replaces the earlier data rather than adding to it.
        for (var i = 0; i < 2; i++)
        {
            var response = await station.UploadAsync("api/import/seating", Archives.Seating(Archives.ExamDate));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(1L, station.Sql("SELECT count(*) FROM koge_PPEExams"));
            Assert.Equal(2L, station.Sql("SELECT count(*) FROM koge_ParticipantsExamPlaces"));
            Assert.Equal(1L, station.Sql("SELECT count(*) FROM sh_ExamShedule"));
            Assert.Equal(1L, station.Sql("SELECT count(*) FROM koge_WorkerOnExam"));
        }

        Assert.Equal("<p>Инструкция</p>", station.Sql("SELECT h.Html FROM main_SubjectTests s JOIN kim_HtmlXmlText h ON h.Id = s.HtmlTextId"));

        // Logins are created for both participants and the technician; the separate selvotor
        // account is excluded, and names are sorted so the joined string has a fixed order.
        Assert.Equal("p1,p2,tech", station.Sql("SELECT group_concat(UserName) FROM (SELECT UserName FROM AspNetUsers WHERE UserName <> 'selvotor' ORDER BY UserName)"));
        Assert.Equal("techspec", station.Sql(@"SELECT r.Name FROM AspNetUsers u JOIN AspNetUserRoles ur ON ur.UserId = u.Id
            JOIN AspNetRoles r ON r.Id = ur.RoleId WHERE u.UserName = 'tech'"));
        Assert.Equal("1000017", station.Sql("SELECT KimNumber FROM pl_ParticipantTests t JOIN pl_UserInfo u ON u.Id = t.ParticipantId WHERE u.Login = 'p1'"));
        // p1 receives 1000017 and p2's number is checked against the value KimHelper gives for id
        // 2.
        Assert.Equal(Services.KimHelper.GetKimNumberById(2),
            station.Sql("SELECT KimNumber FROM pl_ParticipantTests t JOIN pl_UserInfo u ON u.Id = t.ParticipantId WHERE u.Login = 'p2'"));
    }

    [Fact]
    public async Task ImportErrorsReachTheCallerWithTheirMessage()
    {
        await using var station = await StationHost.StartAsync();

        // Removing one required entry makes the whole import fail with a message that names the
        // missing file, and no exam row is created.
        var entries = Archives.SeatingEntries(Archives.ExamDate);
        entries.Remove("koge_PPE.xml");
        var missing = await station.UploadAsync("api/import/seating", Archives.Zip(entries));
        Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
        Assert.Contains("В архиве с рассадкой не найден файл koge_PPE.xml", await missing.Content.ReadAsStringAsync());
        Assert.Equal(0L, station.Sql("SELECT count(*) FROM koge_PPEExams"));

        var examId = await station.PrepareExamAsync();

        // Once PrepareExamAsync has prepared the exam, the same seating reload that succeeded in
        // the test above is refused.
        var reload = await station.UploadAsync("api/import/seating", Archives.Seating(Archives.ExamDate));
        Assert.Equal(HttpStatusCode.BadRequest, reload.StatusCode);
        Assert.Contains("Повторная загрузка файла с рассадкой", await reload.Content.ReadAsStringAsync());

        // The KIM archive must match the exam's subject and date; the message names the subject or
        // date that was expected.
        var wrongSubject = await station.UploadAsync($"api/import/kim/{examId}", Archives.Kim(3, Archives.ExamDate, Archives.DataZip()));
        Assert.Equal(HttpStatusCode.BadRequest, wrongSubject.StatusCode);
        Assert.Contains("Необходимый предмет: <b>9 - Информатика</b>", await wrongSubject.Content.ReadAsStringAsync());

        var wrongDate = await station.UploadAsync($"api/import/kim/{examId}", Archives.Kim(9, Archives.ExamDate.AddDays(1), Archives.DataZip()));
        Assert.Equal(HttpStatusCode.BadRequest, wrongDate.StatusCode);
        Assert.Contains("Необходимая дата: <b>20.12.2026</b>", await wrongDate.Content.ReadAsStringAsync());

        var noMetadata = await station.UploadAsync($"api/import/kim/{examId}", Archives.Zip(new() { ["kim.zip"] = Archives.DataZip() }));
        Assert.Equal(HttpStatusCode.BadRequest, noMetadata.StatusCode);
        Assert.Contains("Не найден файл метаданных", await noMetadata.Content.ReadAsStringAsync());
        // None of the refused KIM uploads left an exam file behind.
        Assert.Equal(0L, station.Sql("SELECT count(*) FROM koge_ExamFiles"));
    }

    [Fact]
    public async Task KimArchiveAttachesToTheActiveExamAndActReportCarriesItsCodes()
    {
        await using var station = await StationHost.StartAsync();
        var examId = await station.PrepareExamAsync();
        await station.SeatAsync(examId, "p1");

        // Uploading the KIM archive twice still leaves a single exam file of type 1 for the exam,
        // and its stored data equals the inner zip bytes.
        for (var i = 0; i < 2; i++)
        {
            var kim = await station.UploadAsync($"api/import/kim/{examId}", Archives.Kim(9, Archives.ExamDate, Archives.DataZip()));
            Assert.Equal(HttpStatusCode.OK, kim.StatusCode);
        }

        Assert.Equal(1L, station.Sql("SELECT count(*) FROM koge_ExamFiles WHERE ExamID = @examId AND FileType = 1", new { examId }));
        Assert.Equal(Archives.DataZip(), station.Sql("SELECT f.Data FROM kim_Files f JOIN koge_ExamFiles ef ON ef.FileID = f.Id"));

        // The act report combines codes from the seating fixtures with the KIM archive's checksum
        // value.
        var act = await station.GetJsonAsync<JsonElement>("api/import/act");
        Assert.Equal(12, act.GetProperty("StationCode").GetInt32());
        Assert.Equal(101, act.GetProperty("AuditoryCode").GetInt32());
        Assert.Equal(9, act.GetProperty("SubjectCode").GetInt32());
        Assert.Equal("Информатика", act.GetProperty("SubjectName").GetString());
        Assert.Equal(Archives.ExamDate, act.GetProperty("ExamDate").GetDateTime());
        Assert.Equal("1", act.GetProperty("RowNum").GetString());
        Assert.Equal("А", act.GetProperty("ColNum").GetString());
        Assert.Equal("md5-of-kim", act.GetProperty("KimMd5").GetString());
    }

    [Fact]
    public async Task SpecificationImportStoresItsFilesAndContent()
    {
        await using var station = await StationHost.StartAsync();
        await station.PrepareExamAsync();

        // The specification's files keep their declared ids, links and parent text. Its variant
        // has four tasks and its test settings store a duration of 60.
        Assert.Equal(Archives.DataZip(), station.Sql("SELECT Data FROM kim_Files WHERE Id = 500"));
        Assert.Equal(101L, station.Sql("SELECT HtmlTextId FROM kim_Files WHERE Id = 501"));
        Assert.Equal(100L, station.Sql("SELECT ParentId FROM kim_HtmlXmlText WHERE Id = 101"));
        Assert.Equal("2026-12-20", station.Sql("SELECT ExamDate FROM kim_Variants WHERE Id = 1000 AND SubjectCode = 9"));
        Assert.Equal(4L, station.Sql("SELECT count(*) FROM kim_VariantTasks WHERE VariantId = 1000"));
        Assert.Equal(60L, station.Sql("SELECT Duration FROM main_TestSettings WHERE SubjectCode = 9 AND ExamDate = '2026-12-20'"));

        var model = Archives.Specification();
        // An extra entry, id 502, that has no matching file in the archive makes the import fail
        // with a message naming that id.
        model.Items = model.Items.Append(new WELSAREX.Models.SelfHosted.SpecificationModelKim_Files { Id = 502, FileName = "x" }).ToArray();
        var missingFile = await station.UploadAsync("api/import/specification?examDate=2026-12-20", Archives.SpecificationArchive(model));
        Assert.Equal(HttpStatusCode.BadRequest, missingFile.StatusCode);
        Assert.Contains("Не найден файл Id=502", await missingFile.Content.ReadAsStringAsync());
    }
}
