/*
 * Checks the results endpoints on a finished work and on one closed for absence. It covers the
 * summary with its checksum, the preprof and export views, confirmations and removal flags,
 * removal of voice answers, and writing of the encrypted result file. FinishedWorkAsync builds the
 * common case for p1: the first task and the file task answered, one blank added, and the work
 * finished.
 */
using System.Text.Json;
using ElectronSharp.API;
using Ionic.Zip;
using Xunit;

namespace WELSAREX.Web.SelfHosted.Tests;

public class ExamResultsTests
{
    private const string R = "api/examresults/";

    /// <summary>
    /// p1's finished work: task 1 answered "42", the file task answered with an uploaded file, a blank added
    /// </summary>
    private static async Task<(int ExamId, int WorkId)> FinishedWorkAsync(StationHost station)
    {
        var examId = await station.PrepareExamAsync(6);
        var workId = await station.StartWorkAsync(examId, "p1");
        var work = await station.GetJsonAsync<JsonElement>($"api/exam/test/examwork/{workId}");
        // Answer ids come in task order, so index 0 is task 2000 and index 3 is the file task
        // 2003, as the checksum below confirms.
        var answers = work.GetProperty("Answers").EnumerateArray().Select(a => a.GetProperty("Id").GetInt32()).ToArray();
        // The response body is the new file's id. It becomes the newest kim_Files row, which the
        // checksum check reads back with max(Id).
        var fileId = await (await station.UploadAsync("api/files/upload/3", "answer file"u8.ToArray(), "answer.txt")).Content.ReadAsStringAsync();
        // HtmlText is stored as sent, so the same JSON text reappears in the checksum input and in
        // the exported answers.
        await station.PutJsonAsync("api/exam/test/saveanswer", new { AnswerId = answers[0], HtmlText = "{\"TaskType\":{\"Code\":1},\"Text\":\"42\"}" });
        await station.PutJsonAsync("api/exam/test/saveanswer", new { AnswerId = answers[3], HtmlText = $"{{\"TaskType\":{{\"Code\":2}},\"FileId\":{fileId}}}" });
        // The blank is recorded with the organiser code of PPE exam 1 and shows up in Blanks and
        // ComplectName.
        await station.PostJsonAsync("api/exam/test/examwork/newblank", new { BlankNumber = "2280000000011", ActivationCode = Archives.OrganiserCode, ComplectName = "K1" });
        await station.Client.PutAsync($"api/exam/test/examwork/finish/{workId}/10", null);
        return (examId, workId);
    }

    [Fact]
    public async Task ResultsShowTheAnswersAndSaveTheChecksum()
    {
        await using var station = await StationHost.StartAsync();
        var (_, workId) = await FinishedWorkAsync(station);

        var results = await station.GetJsonAsync<JsonElement>($"{R}{workId}");
        Assert.Equal("Информатика", results.GetProperty("Info").GetProperty("ExamName").GetString());
        Assert.Equal("20.12.2026", results.GetProperty("Info").GetProperty("Date").GetString());
        Assert.Equal("Иванов", results.GetProperty("Info").GetProperty("ParticipantFio").GetProperty("Surname").GetString());
        var tasks = results.GetProperty("Tasks");
        // [наименование_файла] in text 101 becomes the KIM number, an underscore and 1 for task
        // 2000; [номер_КИМ] in text 102 becomes the bare number.
        Assert.StartsWith("<p>Задание 1000017_1 ", tasks[0].GetProperty("QuestionText").GetString());
        Assert.Equal("<p>Скажите 1000017</p>", tasks[1].GetProperty("QuestionText").GetString());
        // Success counts the answered tasks 1 and 4, and NoAnswer counts 2 and 3.
        Assert.Equal(2, results.GetProperty("CountByStatus").GetProperty("Success").GetInt32());
        Assert.Equal(2, results.GetProperty("CountByStatus").GetProperty("NoAnswer").GetInt32());
        Assert.Equal(3, results.GetProperty("TotalTasksCount").GetInt32());
        Assert.Equal(1, results.GetProperty("TotalFilesTasksCount").GetInt32());
        Assert.Equal(1, results.GetProperty("TotalVoiceTasksCount").GetInt32());
        // HasNextExamPart is true here, before any part is marked finished.
        Assert.True(results.GetProperty("HasNextExamPart").GetBoolean());
        Assert.Equal("2280000000011", results.GetProperty("Blanks")[0].GetProperty("BlankNumber").GetString());
        Assert.Equal("K1", results.GetProperty("ComplectName").GetString());
        Assert.True(results.GetProperty("WasParticipantPresent").GetBoolean());
        var checkSum = results.GetProperty("CheckSum").GetString();
        // Worked checksum input: each task is written as its number, a colon and its saved answer,
        // joined by semicolons in task order. Unanswered tasks stay empty, so 1 and 4 carry their
        // JSON while 2 and 3 are blank.
        Assert.Equal(Services.CheckSumCalculator.GenerateCheckSum(
            $"1:{{\"TaskType\":{{\"Code\":1}},\"Text\":\"42\"}};2:;3:;4:{{\"TaskType\":{{\"Code\":2}},\"FileId\":{station.Sql("SELECT max(Id) FROM kim_Files")}}}"), checkSum);
        // The computed sum is also stored on the work.
        Assert.Equal(checkSum, station.Sql("SELECT CheckSum FROM ExamWorks WHERE Id = @workId", new { workId }));

        var preprof = await station.GetJsonAsync<JsonElement>($"{R}preprof/{workId}");
        Assert.Equal(60, preprof.GetProperty("MainTestSettings").GetProperty("Duration").GetInt32());
        Assert.Equal("42", preprof.GetProperty("Tasks")[0].GetProperty("KeyText").GetString());
        Assert.Equal("00000000-0000-0000-0000-000000000001", preprof.GetProperty("Id").GetString());

        var answers = await station.GetJsonAsync<JsonElement>($"{R}getexamanswers/{workId}");
        Assert.Equal("1000017", answers.GetProperty("KimNumber").GetString());
        Assert.Equal(checkSum, answers.GetProperty("CheckSum").GetString());
        // These fields give the name of the exported result file in the last test.
        Assert.Equal("{\"PpeCode\":12,\"ExamDate\":\"2026-12-20T10:00:00\",\"SubjectCode\":9,\"AuditoriumCode\":\"101\",\"PlaceRowNum\":\"1\",\"PlaceColNum\":\"А\"}",
            await station.Client.GetStringAsync($"{R}getexamresultexportfilename/{workId}"));

        var task = await station.GetJsonAsync<JsonElement>($"api/task/{workId}/2000?withClassifiers=true");
        Assert.Equal("42", task.GetProperty("Key").GetProperty("Details")[0].GetProperty("Text").GetString());
        Assert.Contains("\"Text\":\"42\"", task.GetProperty("AnswerBlank").GetString());
        Assert.False(task.GetProperty("HideKeys").GetBoolean());
        Assert.Equal("1", task.GetProperty("Classifiers")[0].GetProperty("Value").GetString());
        // A task id outside the variant answers with 500.
        Assert.Equal(System.Net.HttpStatusCode.InternalServerError, (await station.Client.GetAsync($"api/task/{workId}/9999")).StatusCode);
    }

    [Fact]
    public async Task ChecksumIsSavedOnlyWhenTheParticipantWasPresent()
    {
        await using var station = await StationHost.StartAsync();
        var examId = await station.PrepareExamAsync();
        await station.SeatAsync(examId, "p1");
        // Closing for absence returns the new work's id as the body.
        var workId = await station.Client.GetStringAsync("api/participantlogin/closeexambyabsenceofparticipant");

        var results = await station.GetJsonAsync<JsonElement>($"{R}{workId}");
        Assert.False(results.GetProperty("WasParticipantPresent").GetBoolean());
        // With the participant absent, no checksum is computed or stored.
        Assert.Equal(JsonValueKind.Null, results.GetProperty("CheckSum").ValueKind);
        Assert.Null(station.Sql("SELECT CheckSum FROM ExamWorks WHERE Id = @workId", new { workId }));
    }

    [Fact]
    public async Task ConfirmationsAndPartsAreReadBackInTheResults()
    {
        await using var station = await StationHost.StartAsync();
        var (examId, workId) = await FinishedWorkAsync(station);
        async Task<JsonElement> Results() => await station.GetJsonAsync<JsonElement>($"{R}{workId}");

        await station.PostJsonAsync(R + "confirmblanksandlabcomplect", new { ExamWorkId = workId, BlanksConfirmed = true, NoLabComplectConfirmed = true });
        // SaveFirstPartFinished takes the prepared exam id, while the other calls here take the
        // work id.
        await station.PostJsonAsync(R + "SaveFirstPartFinished", examId);
        await station.PostJsonAsync(R + "saveremovefromexamgoodcause", workId);
        var results = await Results();
        Assert.True(results.GetProperty("BlanksConfirmation").GetBoolean());
        Assert.True(results.GetProperty("NoLabComplectConfirmation").GetBoolean());
        Assert.False(results.GetProperty("HasNextExamPart").GetBoolean());
        // Removal for a good cause reads back as 2 and for a bad cause as 1, and the later call
        // replaces the earlier one.
        Assert.Equal(2, results.GetProperty("Info").GetProperty("RemovedFromExam").GetInt32());

        await station.PostJsonAsync(R + "setFirstPartToBeNotPassed", workId);
        await station.PostJsonAsync(R + "saveremovefromexambadcause", workId);
        results = await Results();
        Assert.True(results.GetProperty("HasNextExamPart").GetBoolean());
        Assert.Equal(1, results.GetProperty("Info").GetProperty("RemovedFromExam").GetInt32());

        await station.PutJsonAsync(R + "setisvoicepartdismissed", new { ExamWorkId = workId, IsVoicePartDismissed = true });
        // SQLite hands the flag back as a 64-bit integer, hence 1L.
        Assert.Equal(1L, station.Sql("SELECT IsVoicePartDismissed FROM ExamWorks WHERE Id = @workId", new { workId }));

        Assert.Equal("true", await station.Client.GetStringAsync($"{R}enableChangePublish/{workId}"));
        // Publishing can be changed only until the prepared exam reaches status 8.
        await station.SetStatusAsync(examId, 8);
        Assert.Equal("false", await station.Client.GetStringAsync($"{R}enableChangePublish/{workId}"));
    }

    [Fact]
    public async Task VoiceAnswersOfTheWorkAreRemoved()
    {
        await using var station = await StationHost.StartAsync();
        var examId = await station.PrepareExamAsync();
        var workId = await station.StartWorkAsync(examId, "p1");
        var answers = (await station.GetJsonAsync<JsonElement>($"api/exam/test/examwork/{workId}")).GetProperty("Answers");
        await station.PutJsonAsync("api/exam/test/saveanswer", new { AnswerId = answers[0].GetProperty("Id").GetInt32(), HtmlText = "{\"TaskType\":{\"Code\":1}}" });
        // Task 2000 gets an ordinary answer and voice task 2001 a type-11 answer before the voice
        // answers are removed.
        await station.PutJsonAsync("api/exam/test/saveanswer", new { AnswerId = answers[1].GetProperty("Id").GetInt32(), HtmlText = "{\"TaskType\":{\"Code\":11}}" });

        await station.PostJsonAsync(R + "removevoiceanswersactiveexam", workId);
        // group_concat with COALESCE joins both answers with a bar. The expected text means task
        // 2000 kept its answer and task 2001 is now empty or null.
        Assert.Equal("{\"TaskType\":{\"Code\":1}}|", station.Sql("SELECT group_concat(COALESCE(Answer, ''), '|') FROM ExamWorkAnswers WHERE ExamWorkId = @workId AND VariantTaskId IN (2000, 2001)", new { workId }));
    }

    [Fact]
    public async Task ResultFileIsWrittenWhereTheSaveDialogPointsAndOpensWithThePassword()
    {
        await using var station = await StationHost.StartAsync();
        var (_, workId) = await FinishedWorkAsync(station);
        var folder = Path.Combine(station.Folder, "dialog");
        Directory.CreateDirectory(folder);

        // Without the folder variable, the download still returns 200 but writes nothing into the
        // folder.
        Assert.Equal(System.Net.HttpStatusCode.OK, (await station.Client.GetAsync($"{R}downloadresults/{workId}")).StatusCode);
        Assert.Empty(Directory.GetFiles(folder));

        // The variable is process-wide, so it is cleared in finally to keep it from reaching other
        // tests.
        Environment.SetEnvironmentVariable(Dialog.FolderVariable, folder);
        try
        {
            Assert.Equal(System.Net.HttpStatusCode.OK, (await station.Client.GetAsync($"{R}downloadresults/{workId}")).StatusCode);
        }
        finally
        {
            Environment.SetEnvironmentVariable(Dialog.FolderVariable, null);
        }

        // The name comes from the export fields: the PPE code padded to four digits, the exam
        // date's year, month and day, the subject code padded to two digits, then the auditorium
        // code, row and column, and .dat at the end.
        using var zip = ZipFile.Read(Path.Combine(folder, "0012_2026_12_20_09_101_1_А.dat"));
        using var json = new MemoryStream();
        // Entries open only with Global.FilePass, because ResultExtractor encrypts them with it.
        zip["answers.json"].ExtractWithPassword(json, Global.FilePass);
        var answers = JsonDocument.Parse(json.ToArray()).RootElement.GetProperty("Answers");
        Assert.Contains("\"Text\":\"42\"", answers[0].GetProperty("Answer").GetString());
        // There is exactly one file entry, the uploaded answer file, named with its id and
        // original name.
        var file = zip.Entries.Single(e => e.FileName.StartsWith("files/"));
        Assert.EndsWith("_answer.txt", file.FileName);
        using var content = new MemoryStream();
        file.ExtractWithPassword(content, Global.FilePass);
        Assert.Equal("answer file", System.Text.Encoding.UTF8.GetString(content.ToArray()));
        using var again = ZipFile.Read(Path.Combine(folder, "0012_2026_12_20_09_101_1_А.dat"));
        // A wrong password makes DotNetZip throw BadPasswordException.
        Assert.Throws<BadPasswordException>(() => again["answers.json"].ExtractWithPassword(new MemoryStream(), "wrong"));
    }
}
