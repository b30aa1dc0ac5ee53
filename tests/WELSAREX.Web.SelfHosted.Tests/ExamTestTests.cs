/*
 * Runs one participant's exam through the exam-test API on a live station, from variant choice to
 * finish. Each test starts its own station and reaches a running work through shared setup calls.
 * It then checks the outcome in two ways: through the JSON the endpoints return and through direct
 * SQL against the station's tables. Several steps depend on state the server keeps between calls,
 * such as the current work or the signed-in user, so the order of calls within a test matters.
 */
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Xunit;

namespace WELSAREX.Web.SelfHosted.Tests;

public class ExamTestTests
{
    /// <summary>
    /// Route prefix shared by every exam-test endpoint below; paths are built by plain
    /// concatenation, so it must keep its trailing slash.
    /// </summary>
    private const string E = "api/exam/test/";

    /// <summary>
    /// Builds a save payload whose HtmlText is itself a serialized JSON string, so the server gets
    /// JSON nested inside a string field. For example, Answer(7, 1, "42") sends AnswerId 7 and
    /// HtmlText {"TaskType":{"Code":1},"Text":"42"}.
    /// </summary>
    private static object Answer(int answerId, int taskType, string text) =>
        new { AnswerId = answerId, HtmlText = JsonSerializer.Serialize(new { TaskType = new { Code = taskType }, Text = text }) };

    /// <summary>
    /// Returns the status and the raw body together, so a test can check both with a single
    /// Assert.Equal against a tuple.
    /// </summary>
    private static async Task<(HttpStatusCode, string)> SaveAnswer(StationHost station, object answer)
    {
        var response = await station.PutJsonAsync(E + "saveanswer", answer);
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ParticipantTakesTheExamFromVariantToFinish()
    {
        await using var station = await StationHost.StartAsync();
        var examId = await station.PrepareExamAsync(5);
        await station.SeatAsync(examId, "p1");
        var subjectTestId = await station.Client.GetStringAsync($"api/participantlogin/getsubjecttestid/{examId}");

        // The description for the subject test carries the same 60-minute duration that the work's
        // TestSettings report further down.
        Assert.Contains("\"Duration\":60", await station.Client.GetStringAsync($"{E}description/{subjectTestId}"));
        var variant = await station.GetJsonAsync<JsonElement>($"{E}variant/resolve/{subjectTestId}");
        Assert.Equal("VariantExist", variant.GetProperty("ResultCode").GetString());
        Assert.Equal(1000, variant.GetProperty("VariantId").GetInt32());
        // A wrong activation code comes back as a server error rather than a client error; only
        // the organiser code from the fixtures passes.
        Assert.Equal(HttpStatusCode.InternalServerError, (await station.Client.GetAsync(E + "checkActivationCode/wrong")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await station.Client.GetAsync(E + "checkActivationCode/" + Archives.OrganiserCode)).StatusCode);
        // timeBefore is the number of seconds left until the exam date. The upper bound adds one
        // second so that rounding between the server's clock and this line cannot fail the range
        // check.
        Assert.InRange(int.Parse(await station.Client.GetStringAsync(E + "examwork/timeBefore")), 0, (int)(Archives.ExamDate - DateTime.Now).TotalSeconds + 1);
        Assert.Contains("\"VariantTaskId\":2001", await station.Client.GetStringAsync($"{E}variant/1000/taskTextHtml"));

        // The new-work endpoint returns the id of the created work as a bare number in the body.
        var workId = int.Parse(await (await station.PostJsonAsync(E + "examwork/new", new { VariantId = 1000 })).Content.ReadAsStringAsync());
        await station.Client.GetStringAsync($"{E}variant/resolve/{subjectTestId}");
        await station.PostJsonAsync(E + "createexamdurationrecord", workId);
        var work = await station.GetJsonAsync<JsonElement>($"{E}examwork/{workId}");
        // Collects the answer row ids in the order the work lists them; the saves below use these
        // ids, and only ids from this work are accepted.
        var answers = work.GetProperty("Answers").EnumerateArray().Select(a => a.GetProperty("Id").GetInt32()).ToArray();
        Assert.Equal(4, answers.Length);
        Assert.Equal("[5]", work.GetProperty("Warnings").GetRawText());
        Assert.Equal(60, work.GetProperty("TestSettings").GetProperty("Duration").GetInt32());

        // A successful single save echoes the answer id back as the body. Task type 11 with the
        // text "voice" is stored so that its text stays in the loaded answer.
        Assert.Equal((HttpStatusCode.OK, answers[0].ToString()), await SaveAnswer(station, Answer(answers[0], 1, "42")));
        Assert.Equal((HttpStatusCode.OK, answers[1].ToString()), await SaveAnswer(station, Answer(answers[1], 11, "voice")));
        // The indexed form keys bind to a list of answers on the server. The registration code
        // matches the KIM number checked at the end of the test.
        var several = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["answers[0].AnswerId"] = answers[0].ToString(), ["answers[0].HtmlText"] = "{\"Text\":\"43\"}"
        });
        Assert.Equal(HttpStatusCode.OK, (await station.Client.PutAsync(E + "saveanswers?registrationCode=1000017", several)).StatusCode);
        var loaded = (await station.GetJsonAsync<JsonElement>($"{E}examwork/{workId}")).GetProperty("Answers");
        // The bulk save stores HtmlText exactly as sent, so answer 0 now holds the raw
        // {"Text":"43"} in place of the earlier "42" payload.
        Assert.Equal("{\"Text\":\"43\"}", loaded[0].GetProperty("Answer").GetString());
        Assert.Contains("voice", loaded[1].GetProperty("Answer").GetString());

        await station.PostJsonAsync(E + "examwork/pause", "2026-12-20T12:00:00Z");
        Assert.Equal("\"2026-12-20T12:00:00Z\"", await station.Client.GetStringAsync(E + "examwork/pause"));
        await station.PostJsonAsync(E + "examwork/setuseblanks", true);
        await station.PostJsonAsync(E + "createchecksum", new { ExamWorkId = workId, Value = "0123456789" });
        await station.PostJsonAsync(E + "savelocaltimervalue", new { ExamWorkId = workId, Value = 77 });
        // SQLite's || joins the columns into one string; the boolean UseBlanks comes back as 1.
        // RemainingSeconds is 3600, which is the 60 from the test settings times 60, and shows
        // that the local timer value of 77 did not change the stored duration.
        Assert.Equal("1|0123456789|77|3600", station.Sql(@"SELECT w.UseBlanks || '|' || w.CheckSum || '|' || w.LocalTimerValue || '|' || d.RemainingSeconds
            FROM ExamWorks w JOIN ExamDurations d ON d.ExamWorkId = w.Id WHERE w.Id = @workId", new { workId }));

        // The last route segment is written as the work's Status, as the next assertion shows;
        // after that, resolve reports that every variant is finished.
        await station.Client.PutAsync($"{E}examwork/finish/{workId}/10", null);
        Assert.Equal(10L, station.Sql("SELECT Status FROM ExamWorks WHERE Id = @workId", new { workId }));
        Assert.Equal("AllVariantFinish", (await station.GetJsonAsync<JsonElement>($"{E}variant/resolve/{subjectTestId}")).GetProperty("ResultCode").GetString());
        Assert.Equal("1000017", (await station.GetJsonAsync<JsonElement>($"{E}currentParticipantTest/{workId}")).GetProperty("KimNumber").GetString());
    }

    [Fact]
    public async Task VariantResolutionAndAnswersOutsideTheWork()
    {
        await using var station = await StationHost.StartAsync();
        Assert.Equal(HttpStatusCode.OK, (await station.UploadAsync("api/import/seating", Archives.Seating(Archives.ExamDate))).StatusCode);
        // The seating import creates the exam, so the highest id is the one it just added.
        var examId = Convert.ToInt32(station.Sql("SELECT max(Id) FROM koge_PPEExams"));
        await station.SetStatusAsync(examId, 5);
        await station.SeatAsync(examId, "p1");
        // Before a specification is imported there is no variant, so resolve reports
        // VariantNotFound even though the participant is seated.
        Assert.Equal("VariantNotFound", (await station.GetJsonAsync<JsonElement>($"{E}variant/resolve/{await station.Client.GetStringAsync(
            $"api/participantlogin/getsubjecttestid/{examId}")}")).GetProperty("ResultCode").GetString());

        await station.UploadAsync("api/import/specification?examDate=2026-12-20", Archives.SpecificationArchive(Archives.Specification()));
        // Before any work has been started or loaded, a save is refused with the "current work not
        // loaded" message, whatever answer id is sent.
        Assert.Equal((HttpStatusCode.BadRequest, "Не загружена текущая работа!"), await SaveAnswer(station, Answer(1, 1, "x")));
        var subjectTest = await station.Client.GetAsync(E + "examwork/participantTest/subjecttest");
        Assert.Equal((HttpStatusCode.BadRequest, "Participant not found"), (subjectTest.StatusCode, await subjectTest.Content.ReadAsStringAsync()));

        var workId = await station.StartWorkAsync(examId, "p1");
        var subjectTestId = await station.Client.GetStringAsync($"api/participantlogin/getsubjecttestid/{examId}");
        var resolved = await station.GetJsonAsync<JsonElement>($"{E}variant/resolve/{subjectTestId}");
        Assert.Equal("VariantExist", resolved.GetProperty("ResultCode").GetString());
        // Once a work exists, resolve points at that same work instead of offering a new variant.
        Assert.Equal(workId, resolved.GetProperty("ExamWorkId").GetInt32());

        await station.Client.GetStringAsync($"{E}examwork/{workId}");
        // Because the work was loaded just above, the refusal here is the "answer is not part of
        // the current work" message, not the "not loaded" one; id 999 is not among the work's
        // answers.
        Assert.Equal((HttpStatusCode.BadRequest, "Запрещено отвечать на вопросы не входящие в текущую работу!"), await SaveAnswer(station, Answer(999, 1, "x")));

        // The timepassed route sets the work's Status to 11, checked directly in the table.
        await station.Client.GetAsync($"{E}examwork/timepassed/{workId}");
        Assert.Equal(11L, station.Sql("SELECT Status FROM ExamWorks WHERE Id = @workId", new { workId }));
    }

    [Fact]
    public async Task BlankNumbersAreCheckedBeforeTheyAreAdded()
    {
        await using var station = await StationHost.StartAsync();
        var examId = await station.PrepareExamAsync();
        var firstWorkId = await station.StartWorkAsync(examId, "p1");
        // Blank 2280000000028 is registered to p1's work. The later attempt to add it to p2's work
        // must fail, because the number is already taken.
        await station.PostJsonAsync(E + "examwork/newblank", new { BlankNumber = "2280000000028", ActivationCode = Archives.OrganiserCode, ComplectName = "K0" });
        var workId = await station.StartWorkAsync(examId, "p2");

        // Adds a blank to the current work, which is p2's after the second StartWorkAsync. A null
        // ErrorMessage counts as success and comes back as "ok".
        async Task<string> Blank(string number, string code = Archives.OrganiserCode)
        {
            var result = JsonDocument.Parse(await (await station.PostJsonAsync(E + "examwork/newblank",
                new { BlankNumber = number, ActivationCode = code, ComplectName = "K1" })).Content.ReadAsStringAsync()).RootElement;
            return result.GetProperty("ErrorMessage").GetString() ?? "ok";
        }

        // The organiser code is checked before the number, so even a well-formed number is refused
        // when the code is wrong.
        Assert.Equal("Неверный код организатора", await Blank("2280000000011", "wrong"));
        // An empty number is accepted but stores nothing; the query below finds only one blank for
        // this work.
        Assert.Equal("ok", await Blank(""));
        Assert.Equal("ok", await Blank("2280000000011"));
        // A twelve-digit number, the valid number with its last digit changed, and a number with
        // different leading digits are all refused as malformed barcodes.
        Assert.Equal("Неверный штрих-код бланка", await Blank("228000000001"));
        Assert.Equal("Неверный штрих-код бланка", await Blank("2280000000012"));
        Assert.Equal("Неверный штрих-код бланка", await Blank("2210000000018"));
        // Adding the same number to the same work a second time gives the "entered earlier"
        // message rather than the "cannot use" one that appears for another work's blank.
        Assert.Equal("Номер штрих-кода введён ранее", await Blank("2280000000011"));
        Assert.Equal("Невозможно использовать указанный штрихкод", await Blank("2280000000028"));

        Assert.Equal("2280000000011", station.Sql("SELECT group_concat(BlankNumber) FROM ExamWorkBlanks WHERE ExamWorkId = @workId", new { workId }));
        // The complect name sent with the most recent accepted blank is stored on the work itself.
        Assert.Equal("K1", station.Sql("SELECT ComplectName FROM ExamWorks WHERE Id = @workId", new { workId }));
        Assert.Equal(firstWorkId, Convert.ToInt32(station.Sql("SELECT ExamWorkId FROM ExamWorkBlanks WHERE BlankNumber = '2280000000028'")));
    }

    [Fact]
    public async Task DurationJobDecreasesOnlyRunningWorks()
    {
        await using var station = await StationHost.StartAsync();
        var examId = await station.PrepareExamAsync();
        var finished = await station.StartWorkAsync(examId, "p1");
        await station.PostJsonAsync(E + "createexamdurationrecord", finished);
        await station.Client.PutAsync($"{E}examwork/finish/{finished}/10", null);
        var running = await station.StartWorkAsync(examId, "p2");
        await station.PostJsonAsync(E + "createexamdurationrecord", running);
        await station.PostJsonAsync(E + "createexamdurationrecord", running);
        // Creating the duration record twice for the same work leaves a single row.
        Assert.Equal(1L, station.Sql("SELECT count(*) FROM ExamDurations WHERE ExamWorkId = @running", new { running }));

        long Remaining(int workId) => (long)station.Sql("SELECT RemainingSeconds FROM ExamDurations WHERE ExamWorkId = @workId", new { workId });
        // Triggers the scheduled duration job on demand. It then polls every 100 ms, up to 50
        // times (about 5 s), until the remaining seconds fall to the expected value. When the
        // value never falls, as in the check after Status 2, the loop runs to its limit.
        async Task RunJobAsync(long expected, int workId)
        {
            var scheduler = await station.Services.GetRequiredService<ISchedulerFactory>().GetScheduler();
            await scheduler.TriggerJob(new JobKey("ExamDurationJob"));
            for (var i = 0; i < 50 && Remaining(workId) > expected; i++)
                await Task.Delay(100);
        }

        var start = Remaining(running);
        var finishedStart = Remaining(finished);
        await RunJobAsync(start - 10, running);
        Assert.True(Remaining(running) <= start - 10);
        // The work finished with Status 10 keeps its remaining seconds, so the job only counts
        // down works that are still running.
        Assert.Equal(finishedStart, Remaining(finished));

        await station.Client.PutAsync($"{E}examwork/finish/{running}/2", null);
        var paused = Remaining(running);
        await RunJobAsync(paused - 10, running);
        Assert.Equal(paused, Remaining(running));

        // only a signed-in user clears the durations
        await station.PostJsonAsync(E + "clearexamduration", new { });
        // Both duration rows are still there after the anonymous call; the count falls to zero
        // only after signing in with the techspec role.
        Assert.Equal(2L, station.Sql("SELECT count(*) FROM ExamDurations"));
        await station.LoginAsync("tech", "tech1", "techspec");
        await station.PostJsonAsync(E + "clearexamduration", new { });
        Assert.Equal(0L, station.Sql("SELECT count(*) FROM ExamDurations"));
    }

    [Fact]
    public async Task MapsAreListedSavedUpdatedAndExported()
    {
        await using var station = await StationHost.StartAsync();

        // Saving without an Id creates a map and returns its new id; saving with that Id updates
        // the same row and returns the same id, so the list still holds a single map.
        var id = await (await station.PostJsonAsync(E + "saveMapEntity", new { Name = "Карта", Data = "{}" })).Content.ReadAsStringAsync();
        Assert.Equal(id, await (await station.PostJsonAsync(E + "saveMapEntity", new { Id = int.Parse(id), Name = "Карта мира", Data = "[]" })).Content.ReadAsStringAsync());
        var maps = await station.GetJsonAsync<JsonElement>(E + "maplist");
        Assert.Equal("Карта мира", maps.EnumerateArray().Single().GetProperty("Name").GetString());

        var settings = await station.GetJsonAsync<JsonElement>(E + "mapsettings");
        Assert.Equal(1, settings.GetProperty("Count").GetInt32());
        var exportPath = settings.GetProperty("ExportPath").GetString();
        // Any export left from an earlier run is deleted first, so the file read below can only
        // have been written by this export call.
        if (File.Exists(exportPath))
            File.Delete(exportPath);
        await station.Client.GetAsync(E + "exportmaplist");
        Assert.Equal("Карта мира", JsonDocument.Parse(File.ReadAllText(exportPath)).RootElement[0].GetProperty("Name").GetString());
    }
}
