/*
 * Drives the account endpoints of a started station end to end. It covers sign-in of the technical
 * specialist and participants with their activation codes, lockout after repeated failures, the
 * page a client is sent to for each prepared-exam status, and the session calls that follow
 * whichever participant is seated. Each test starts and disposes its own station.
 */
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using Xunit;

namespace WELSAREX.Web.SelfHosted.Tests;

public class AccountTests
{
    /// <summary>
    /// Errors come back as 400 with a JSON body, and the message sits in error_description.
    /// </summary>
    private static async Task<string> ErrorOf(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("error_description").GetString();
    }

    [Fact]
    public async Task TechSpecialistSignsInWithTheArchivePasswordAndLogsOutWithIt()
    {
        await using var station = await StationHost.StartAsync();
        await station.PrepareExamAsync();

        // tech's activation code is Tech1 in the seating archive. Signing in with TECH1 succeeds,
        // so the sign-in compare ignores case; the logout below uses the code as stored.
        var login = await station.LoginAsync("tech", "TECH1", "techspec");
        Assert.Equal(HttpStatusCode.OK, login.StatusCode);
        // HtmlEncoder.Default turns Cyrillic characters and the number sign into numeric entities,
        // which matches how the page renders the specialist's short name and school.
        Assert.Contains(HtmlEncoder.Default.Encode("Сидоров П. И., Школа № 1"), await station.Client.GetStringAsync("home"));

        // A wrong code returns false. The stored code returns true, after which home no longer
        // shows the specialist.
        Assert.Equal("false", await (await station.Client.PostAsync("api/Account/LogoutByLogin?password=wrong", null)).Content.ReadAsStringAsync());
        Assert.Equal("true", await (await station.Client.PostAsync("api/Account/LogoutByLogin?password=Tech1", null)).Content.ReadAsStringAsync());
        Assert.DoesNotContain(HtmlEncoder.Default.Encode("Сидоров"), await station.Client.GetStringAsync("home"));
    }

    [Fact]
    public async Task LoginRefusesWrongUsersAndLocksOutAfterRepeatedFailures()
    {
        await using var station = await StationHost.StartAsync();
        var examId = await station.PrepareExamAsync();

        // An unknown login and a participant signing in with techspec get the same message. tech
        // without techspec is refused as having an unconfirmed email.
        Assert.Equal("The username or password is incorrect.", await ErrorOf(await station.LoginAsync("nobody", "x")));
        Assert.Equal("The username or password is incorrect.", await ErrorOf(await station.LoginAsync("p1", "part1", "techspec")));
        Assert.Equal("User email not confirmed.", await ErrorOf(await station.LoginAsync("tech", "tech1")));
        var external = await station.Client.GetAsync("api/Account/ExternalLogin");
        Assert.Equal(HttpStatusCode.BadRequest, external.StatusCode);
        Assert.Equal("Вход через внешние сервисы не поддерживается.", await external.Content.ReadAsStringAsync());

        // With MaxFailedAccessAttempts of 5, the loop makes four failures that report a wrong
        // password. The fifth failure already answers locked out, and after it even p2's right
        // code, Part2 in any case, is refused.
        for (var i = 1; i < Identity.IdentityUserManager.MaxFailedAccessAttempts; i++)
            Assert.Equal("The username or password is incorrect.", await ErrorOf(await station.LoginAsync("p2", "wrong")));
        Assert.Equal("User is lockedout.", await ErrorOf(await station.LoginAsync("p2", "wrong")));
        Assert.Equal("User is lockedout.", await ErrorOf(await station.LoginAsync("p2", "part2")));

        Assert.Equal(HttpStatusCode.OK, (await station.LoginAsync("p1", "PART1")).StatusCode);
        // Once p1's work has started, a second sign-in as p1 is refused.
        await station.StartWorkAsync(examId, "p1");
        var again = await station.LoginAsync("p1", "part1");
        Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        Assert.Contains("User already logged in", await again.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ActiveUrlFollowsTheStatusOfTheActivePreparedExam()
    {
        await using var station = await StationHost.StartAsync();
        // With no prepared exam yet, the client is sent to exam set-up.
        Assert.Equal("/ExamSetUp/main", await station.Client.GetStringAsync("api/Account/GetActiveUrl"));
        var examId = await station.PrepareExamAsync();

        async Task<string> UrlAt(int status)
        {
            await station.SetStatusAsync(examId, status);
            return await station.Client.GetStringAsync("api/Account/GetActiveUrl");
        }

        // Worked mapping: status 1 goes to set-up; 2, 4 and 5 go to information input, KIM number
        // entry and instruction with the exam id. Statuses 6, 7, 9 and 20 need a work and carry
        // its id, and the status-20 path is expected without a leading slash.
        Assert.Equal("/ExamSetUp/main", await UrlAt(1));
        Assert.Equal($"/ParticipantLogin/informationinput/{examId}", await UrlAt(2));
        Assert.Equal($"/ParticipantLogin/examrecordkimnumber/{examId}", await UrlAt(4));
        Assert.Equal($"/ParticipantLogin/instruction/{examId}", await UrlAt(5));

        var workId = await station.StartWorkAsync(examId, "p1");
        Assert.Equal($"/exam/test/work/{workId}", await UrlAt(6));
        Assert.Equal($"/examresults/{workId}", await UrlAt(7));
        Assert.Equal($"/examresults/export/{workId}", await UrlAt(9));
        Assert.Equal($"exam/test/subject/{workId}/instruction", await UrlAt(20));

        // a finished work leaves "work in progress" for the results
        await station.Client.PutAsync($"api/exam/test/examwork/finish/{workId}/10", null);
        Assert.Equal($"/examresults/{workId}", await UrlAt(6));
    }

    [Fact]
    public async Task SessionCallsReportTheSeatedParticipantAndItsWork()
    {
        await using var station = await StationHost.StartAsync();
        var examId = await station.PrepareExamAsync();
        // sessionTime is empty until a duration record exists for the work.
        Assert.Equal("", await station.Client.GetStringAsync("api/user/sessionTime"));

        var workId = await station.StartWorkAsync(examId, "p1");
        Assert.Equal(examId.ToString(), await station.Client.GetStringAsync("api/Account/GetActivePreparedExamId"));
        Assert.Equal(workId.ToString(), await station.Client.GetStringAsync($"api/Account/GetExamWorkIdByPreparedExamId/{examId}"));
        // Returns false while the newest work belongs to the seated participant.
        Assert.Equal("false", await station.Client.GetStringAsync("api/Account/IsSessionClearNeeded"));

        var user = await station.GetJsonAsync<JsonElement>("api/user");
        Assert.Equal("p1", user.GetProperty("Login").GetString());
        // p1's KIM number comes straight from its ParticipantTests row, and ParallelId is the Uid
        // of parallel 1 in the seating archive.
        Assert.Equal("1000017", user.GetProperty("KimNumber").GetString());
        Assert.Equal("11111111-1111-1111-1111-111111111111", user.GetProperty("ParallelId").GetString());

        await station.PostJsonAsync("api/exam/test/createexamdurationrecord", workId);
        // Only the UTC date prefix is compared, since the exact start time cannot be predicted.
        Assert.StartsWith(DateTime.UtcNow.ToString("yyyy-MM-ddT"), await station.Client.GetStringAsync("api/user/sessionTime"));

        // the seat changes to p2: the user and the KIM page follow it; the newest work is still p1's
        await station.SeatAsync(examId, "p2");
        // p2's ParticipantTests row has no KimNumber, so the expected number is the one KimHelper
        // derives from id 2.
        var kimNumber = Services.KimHelper.GetKimNumberById(2);
        user = await station.GetJsonAsync<JsonElement>("api/user");
        Assert.Equal(("p2", kimNumber), (user.GetProperty("Login").GetString(), user.GetProperty("KimNumber").GetString()));
        // Task text 101's parent template 100 holds [номер_КИМ], which is replaced by the seated
        // participant's number.
        Assert.StartsWith($"<div>КИМ {kimNumber}</div>", await station.Client.GetStringAsync("api/kimtemplate/101"));
        Assert.Equal("true", await station.Client.GetStringAsync("api/Account/IsSessionClearNeeded"));
        Assert.Equal(HttpStatusCode.OK, (await station.Client.PutAsync("api/Account/ClearCurrentSession", null)).StatusCode);

        // closing p2's exam for absence makes p2's work the newest
        await station.Client.GetStringAsync("api/participantlogin/closeexambyabsenceofparticipant");
        Assert.Equal("false", await station.Client.GetStringAsync("api/Account/IsSessionClearNeeded"));
    }
}
