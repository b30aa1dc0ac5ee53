/*
 * Drives the participant-login and system-function HTTP endpoints of a self-hosted station through
 * StationHost, checking the JSON bodies, the status codes and the SQLite rows behind them. Each
 * test starts its own station, usually prepares an exam with PrepareExamAsync and seats or starts
 * a participant, then calls endpoints in the order their state needs. Found results come back as
 * 200 with a body, and misses as 204. Sql reads the database directly, so integer columns compare
 * as long.
 */
using System.Net;
using System.Text.Json;
using Xunit;

namespace WELSAREX.Web.SelfHosted.Tests;

public class ParticipantLoginTests
{
    /// <summary>
    /// Route prefix shared by every participant-login call; endpoint names are appended to it as
    /// they stand.
    /// </summary>
    private const string P = "api/participantlogin/";

    [Fact]
    public async Task FindsTheParticipantOfTheActiveExamByNameAndDocument()
    {
        await using var station = await StationHost.StartAsync();
        var examId = await station.PrepareExamAsync();
        var ivanov = new { Surname = " иванов ", Name = "ИВАН", SecondName = "Иванович", DocumentSeries = "4510", DocumentNumber = "123456" };

        // The search ignores case and surrounding spaces: " иванов " and "ИВАН" still find the
        // stored "Иванов", with class, school, exam and seat attached.
        var found = JsonDocument.Parse(await (await station.PostJsonAsync(P + "findbyfioanddocument", ivanov)).Content.ReadAsStringAsync()).RootElement;
        Assert.Equal("Иванов", found.GetProperty("Surname").GetString());
        Assert.Equal("11А", found.GetProperty("Class").GetString());
        Assert.Equal("Школа № 1", found.GetProperty("School").GetString());
        Assert.Equal(examId, found.GetProperty("ExamId").GetInt32());
        Assert.Equal(await station.SeatAsync(examId, "p1"), found.GetProperty("ParticipantExamPlaceId").GetInt32());

        // Searching by document alone or by name alone succeeds for a seated participant.
        Assert.Equal(HttpStatusCode.OK, (await station.PostJsonAsync(P + "finddocument", new { DocumentSeries = "4510", DocumentNumber = "123456" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await station.PostJsonAsync(P + "findfio", new { Surname = "Петрова", Name = "Анна", SecondName = "Сергеевна" })).StatusCode);
        // The right name with a wrong document number gives 204, so the combined search needs both
        // to match.
        Assert.Equal(HttpStatusCode.NoContent, (await station.PostJsonAsync(P + "findbyfioanddocument",
            new { ivanov.Surname, ivanov.Name, ivanov.SecondName, DocumentSeries = "4510", DocumentNumber = "654321" })).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await station.PostJsonAsync(P + "findfio", new { Surname = "Нет", Name = "Такого", SecondName = "" })).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await station.PostJsonAsync(P + "finddocument", new { DocumentSeries = "4511", DocumentNumber = "123456" })).StatusCode);
    }

    /// <summary>
    /// Each row gives a document type, a series and number that must both pass, a bad pair whose
    /// number must fail, and whether the bad series still passes; only type 14 accepts its bad
    /// series "x".
    /// </summary>
    [Theory]
    [InlineData(0, "AB-1", "12345", "#", "#", false)]
    [InlineData(1, "4510", "123456", "45", "12", false)]
    [InlineData(2, "", "123456", "1", "1234567", false)]
    [InlineData(4, "12", "1234567", "123", "123", false)]
    [InlineData(6, "AБ-1", "A12", "#", "#", false)]
    [InlineData(11, "АБ", "1234567", "AB", "123", false)]
    [InlineData(12, "12", "123456", "1", "1", false)]
    [InlineData(14, "", "12345678А", "x", "12345678М", true)]
    [InlineData(16, "ув", "1234567", "АА", "12", false)]
    public async Task DocumentValidatorsOfEachTypeAcceptAndRefuse(int type, string series, string number, string badSeries, string badNumber,
        bool badSeriesAccepted)
    {
        await using var station = await StationHost.StartAsync();

        // Values are URI-escaped because series and numbers hold Cyrillic letters, "#" and "-";
        // the result is the pair (series valid, number valid).
        async Task<(bool, bool)> Validate(string s, string n)
        {
            var state = await station.GetJsonAsync<JsonElement>(
                $"{P}validatedocument?series={Uri.EscapeDataString(s)}&number={Uri.EscapeDataString(n)}&type={type}");
            return (state.GetProperty("SeriesValidated").GetBoolean(), state.GetProperty("NumberValidated").GetBoolean());
        }

        Assert.Equal((true, true), await Validate(series, number));
        // The bad number is always refused, while the series result follows badSeriesAccepted.
        Assert.Equal((badSeriesAccepted, false), await Validate(badSeries, badNumber));
    }

    [Fact]
    public async Task NameAndExamDocumentValidation()
    {
        await using var station = await StationHost.StartAsync();
        var examId = await station.PrepareExamAsync();
        await station.SeatAsync(examId, "p1");

        // The name-part check answers only with a status code: 200 when the part is valid and 204
        // when it is not.
        async Task<HttpStatusCode> Fio(string part, bool isSecondName) =>
            (await station.Client.GetAsync($"{P}validatefio?fioPart={Uri.EscapeDataString(part)}&isSecondName={isSecondName}")).StatusCode;
        // A hyphenated Cyrillic name passes, a Latin name fails, and an empty part fails even when
        // it is the second name.
        Assert.Equal(HttpStatusCode.OK, await Fio("Анна-Мария", false));
        Assert.Equal(HttpStatusCode.NoContent, await Fio("Anna", false));
        Assert.Equal(HttpStatusCode.NoContent, await Fio("", true));

        // the seated participant's document is a passport (type 1)
        var state = await station.GetJsonAsync<JsonElement>($"{P}validatedocumentbyexamid?series=4510&number=12345&examId={examId}");
        // Series 4510 matches the passport rule, but the five-digit number 12345 is refused.
        Assert.True(state.GetProperty("SeriesValidated").GetBoolean());
        Assert.False(state.GetProperty("NumberValidated").GetBoolean());
    }

    [Fact]
    public async Task PlacesNamesAndExamOfTheSeatedParticipant()
    {
        await using var station = await StationHost.StartAsync();
        var examId = await station.PrepareExamAsync();
        var placeId = await station.SeatAsync(examId, "p1");

        // Single() also asserts that the prepared exam has exactly one auditorium; its Code is the
        // auditoriumId used below.
        var auditorium = (await station.GetJsonAsync<JsonElement>($"{P}getauditoriumlistbypreparedexamid/{examId}")).EnumerateArray().Single();
        Assert.Equal("Аудитория 101", auditorium.GetProperty("Name").GetString());
        var audId = auditorium.GetProperty("Code").GetString();
        Assert.Equal("[\"1\",\"2\"]", await station.Client.GetStringAsync($"{P}getauditoriumrowslist?preparedExamId={examId}&auditoriumId={audId}"));
        // Row 1 has a single column "А" whose Id is the seated place, so p1 sits at 1-А, which the
        // summary below repeats.
        Assert.Equal($"[{{\"Id\":{placeId},\"Name\":\"А\"}}]", await station.Client.GetStringAsync(
            $"{P}getauditoriumcolslist?preparedExamId={examId}&auditoriumId={audId}&placeRowNum=1"));
        Assert.Contains("\"Name\":\"2-Б\"", await station.Client.GetStringAsync($"{P}getauditoriumplaceslist?preparedExamId={examId}&auditoriumId={audId}"));

        Assert.Equal("{\"FIO\":\"Иванов Иван Иванович\",\"Document\":\"4510 - 123456\",\"Auditorium\":\"101 - Аудитория 101\",\"Place\":\"1-А\"}",
            await station.Client.GetStringAsync($"{P}getparticipantfioinfo/{placeId}"));
        Assert.Equal("{\"Date\":\"20.12.2026\",\"Name\":\"Информатика\"}", await station.Client.GetStringAsync($"{P}getpreparedexamname/{examId}"));
        Assert.Equal("{\"Surname\":\"Иванов\",\"Name\":\"Иван\",\"SecondName\":\"Иванович\"}",
            await station.Client.GetStringAsync($"{P}getcurrentusernamebypreparedexamid/{examId}"));
        Assert.Equal("1000017", await station.Client.GetStringAsync($"{P}GetKimNumberByPreparedExamId/{examId}"));
        Assert.Equal("false", await station.Client.GetStringAsync($"{P}getpreparedexamisovz/{examId}"));
        // The subject test id returned is the newest row of main_SubjectTests.
        Assert.Equal(station.Sql("SELECT max(Id) FROM main_SubjectTests").ToString(), await station.Client.GetStringAsync($"{P}getsubjecttestid/{examId}"));
        // The current exam id reads 0 until SetStatusAsync gives the exam status 3, after which it
        // returns that exam.
        Assert.Equal("0", await station.Client.GetStringAsync($"{P}getpreparedexamid"));
        await station.SetStatusAsync(examId, 3);
        Assert.Equal(examId.ToString(), await station.Client.GetStringAsync($"{P}getpreparedexamid"));

        // Compares a previously found place with the current one for this exam.
        async Task<string> Compare(int previous, int current) =>
            await station.Client.GetStringAsync($"{P}comparefindedids?examId={examId}&previousParticipantPlaceId={previous}&currentParticipantPlaceId={current}");
        // Same seated place gives 1, a change of place gives 2, and the same place that is not the
        // seated one gives 3.
        Assert.Equal("1", await Compare(placeId, placeId));
        Assert.Equal("2", await Compare(placeId, placeId + 1));
        Assert.Equal("3", await Compare(placeId + 1, placeId + 1));
    }

    [Fact]
    public async Task CorrectionIsAppliedOnlyWhenAskedAndSeatChangesMoveTheParticipant()
    {
        await using var station = await StationHost.StartAsync();
        var examId = await station.PrepareExamAsync();
        var placeId = await station.SeatAsync(examId, "p1");
        // Reads the surname straight from pl_UserInfo, so the checks see stored data rather than
        // API output.
        string Surname() => (string)station.Sql("SELECT Surname FROM pl_UserInfo WHERE Login = 'p1'");

        // Saving a correction leaves pl_UserInfo untouched; only updatefromcorrection copies it
        // over.
        await station.PostJsonAsync(P + "savecorrection", new { PreparedExamId = examId, Surname = "Иваненко", DocumentNumber = "" });
        Assert.Equal("Иванов", Surname());
        await station.PostJsonAsync(P + "updatefromcorrection", examId);
        Assert.Equal("Иваненко", Surname());
        // The empty DocumentNumber in the correction did not overwrite the stored number.
        Assert.Equal("123456", station.Sql("SELECT DocumentNumber FROM pl_UserInfo WHERE Login = 'p1'"));
        await station.Client.DeleteAsync($"{P}deletecorrectionbypreparedexamid/{examId}");
        // Deleting by exam id leaves no correction rows, since only this one was saved.
        Assert.Equal(0L, station.Sql("SELECT count(*) FROM koge_Corrections"));

        var places = await station.GetJsonAsync<JsonElement>(P + "getallplacesinpreparedauditorium");
        // Two places, with only the first marked as selected.
        Assert.Equal(new[] { true, false }, places.EnumerateArray().Select(x => x.GetProperty("Selected").GetBoolean()));
        // Moving the exam to the next place switches its participant to Петрова, and her isovz
        // flag is then true.
        await station.PostJsonAsync(P + "updatepreparedexamplace", new { preparedExamId = examId, participantExamPlaceId = placeId + 1 });
        Assert.Equal("{\"Surname\":\"Петрова\",\"Name\":\"Анна\",\"SecondName\":\"Сергеевна\"}",
            await station.Client.GetStringAsync($"{P}getcurrentusernamebypreparedexamid/{examId}"));
        Assert.Equal("true", await station.Client.GetStringAsync($"{P}getpreparedexamisovz/{examId}"));
    }

    [Fact]
    public async Task ClosingForAbsenceClosesTheSeatedParticipantsWork()
    {
        await using var station = await StationHost.StartAsync();
        var examId = await station.PrepareExamAsync();
        var placeId = await station.SeatAsync(examId, "p1");

        // The preliminary close only marks the exam as absent and creates no exam work yet.
        await station.Client.GetAsync(P + "closeexambyabsenceofparticipantpre");
        Assert.Equal(1L, station.Sql("SELECT ParticipantAbsent FROM koge_PPEExams WHERE Id = @examId", new { examId }));
        Assert.Equal(0L, station.Sql("SELECT count(*) FROM ExamWorks"));

        // The full close creates p1's work, returns its id and sets its Status to 12.
        var workId = await station.Client.GetStringAsync(P + "closeexambyabsenceofparticipant");
        Assert.Equal(12L, station.Sql("SELECT Status FROM ExamWorks WHERE Id = @workId AND Login = 'p1'", new { workId }));

        // Closing with a seat change creates a separate work for p2 and moves the exam's place to
        // placeId + 1.
        var otherWorkId = await station.Client.GetStringAsync($"{P}closeexambyabsenceofparticipantwithchangeplace/{placeId + 1}");
        Assert.NotEqual(workId, otherWorkId);
        Assert.Equal(12L, station.Sql("SELECT Status FROM ExamWorks WHERE Id = @otherWorkId AND Login = 'p2'", new { otherWorkId }));
        Assert.Equal((long)placeId + 1, station.Sql("SELECT ParticipantExamPlaceId FROM koge_PPEExams WHERE Id = @examId", new { examId }));
    }

    [Fact]
    public async Task ExamStartKimFileVoiceAndSystemFunctions()
    {
        await using var station = await StationHost.StartAsync();
        var examId = await station.PrepareExamAsync();
        // StartWorkAsync gives the work id that the duration, timer and answer calls below use.
        var workId = await station.StartWorkAsync(examId, "p1");
        const string S = "api/systemfunctions/";

        // Before a duration record exists the exam counts as not started and no time has passed.
        Assert.Equal("false", await station.Client.GetStringAsync(P + "isparticipantexamstarted"));
        Assert.Equal("0", await station.Client.GetStringAsync(P + "getexamtimepassed"));
        await station.PostJsonAsync("api/exam/test/createexamdurationrecord", workId);
        Assert.Equal("true", await station.Client.GetStringAsync(P + "isparticipantexamstarted"));
        // The range leaves up to ten seconds of margin for time spent during the test.
        Assert.InRange(int.Parse(await station.Client.GetStringAsync(P + "getexamtimepassed")), 3590, 3600);
        var timers = await station.GetJsonAsync<JsonElement>($"{P}gettimersdata/{workId}");
        Assert.Equal(60, timers.GetProperty("Duration").GetInt32());
        Assert.Equal(3600, timers.GetProperty("RemainingSeconds").GetInt32());

        await station.PostJsonAsync(P + "savekimnumberfileid", new { PreparedExamId = examId, FileId = 501 });
        await station.PostJsonAsync(P + "SaveVoiceIsFirst", new { PreparedExamId = examId.ToString(), VoiceIsFirst = 1 });
        // SQLite's || joins both columns so one query checks the file id and the voice flag
        // together.
        Assert.Equal("501|1", station.Sql("SELECT KimNumberFileId || '|' || VoiceIsFirst FROM koge_PPEExams WHERE Id = @examId", new { examId }));

        // The log entry is found by UserId 7, the value sent here.
        await station.PostJsonAsync(S + "log", new { Message = "проверка", UserId = 7 });
        Assert.Equal("проверка", station.Sql("SELECT Message FROM SystemLog WHERE UserId = 7"));
        Assert.Equal(HttpStatusCode.OK, (await station.PostJsonAsync(S + "log-message", new { Identifier = "x", Message = "y", Type = 2 })).StatusCode);
        // The plain activation check takes ORG123 and refuses Part1, which passes only as the
        // participant code for this exam.
        Assert.Equal("true", await station.Client.GetStringAsync(S + "validateactivationcode?code=ORG123&preparedExamId=0"));
        Assert.Equal("false", await station.Client.GetStringAsync(S + "validateactivationcode?code=Part1&preparedExamId=0"));
        Assert.Equal("true", await station.Client.GetStringAsync($"{S}validateparticipantactivationcode?code=Part1&preparedExamId={examId}"));
        Assert.Equal("false", await station.Client.GetStringAsync($"{S}validateparticipantactivationcode?code=Part2&preparedExamId={examId}"));

        await station.Client.PostAsync($"{S}update-voice-part-answers-status?examWorkId={workId}", null);
        // Of four answers ordered by Id, only the second gets Status 1.
        Assert.Equal("0,1,0,0", station.Sql("SELECT group_concat(Status) FROM (SELECT Status FROM ExamWorkAnswers WHERE ExamWorkId = @workId ORDER BY Id)", new { workId }));
        await station.Client.PostAsync($"{S}add-work-time-for-audio?examWorkId={workId}", null);
        // RemainingSeconds grows from 3600 to 4200, so the audio call adds 600 seconds.
        Assert.Equal(4200L, station.Sql("SELECT RemainingSeconds FROM ExamDurations WHERE ExamWorkId = @workId", new { workId }));
    }
}
