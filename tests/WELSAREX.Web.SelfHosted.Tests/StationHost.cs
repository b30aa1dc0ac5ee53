using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WELSAREX.Web.SelfHosted.Tests;

/// <summary>
/// The station started as Program builds it, on a free loopback port, with its SQLite file and content root in a
/// temp folder. One at a time: Program keeps its configuration in a static.
/// </summary>
public sealed class StationHost : IAsyncDisposable
{
    public string Folder { get; }
    public string DbFile => Path.Combine(Folder, "koge.db");
    public HttpClient Client { get; private set; }
    public IServiceProvider Services => _host.Services;
    private IHost _host;

    public StationHost(string folder = null)
    {
        Folder = folder ?? Directory.CreateTempSubdirectory("station").FullName;
        Directory.CreateDirectory(Path.Combine(Folder, "wwwroot", "bundles"));
    }

    public static async Task<StationHost> StartAsync(string folder = null)
    {
        var station = new StationHost(folder);
        await station.StartAsync();
        return station;
    }

    public async Task StartAsync()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var settings = new Dictionary<string, string>
        {
            ["Kestrel:Port"] = port.ToString(),
            ["ConnectionStrings:Sqlite"] = "Data Source=" + DbFile,
            ["Sqlite:File"] = DbFile
        };
        Program.Configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        _host = Program.BuildWebHost(settings.Select(s => $"--{s.Key}={s.Value}").Append("--contentRoot=" + Folder).ToArray());
        await _host.StartAsync();
        Client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
        {
            BaseAddress = new Uri($"http://127.0.0.1:{port}/")
        };
    }

    public Task<HttpResponseMessage> UploadAsync(string url, byte[] file, string fileName = "archive.zip", string mimeType = "application/octet-stream")
    {
        var content = new ByteArrayContent(file);
        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(mimeType);
        return Client.PostAsync(url, new MultipartFormDataContent { { content, "file", fileName } });
    }

    /// <summary>
    /// JSON with the property names as written: the station binds them case-sensitively
    /// </summary>
    public static StringContent Json(object body) => new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

    public Task<HttpResponseMessage> PostJsonAsync(string url, object body) => Client.PostAsync(url, Json(body));

    public Task<HttpResponseMessage> PutJsonAsync(string url, object body) => Client.PutAsync(url, Json(body));

    public async Task<T> GetJsonAsync<T>(string url) => JsonSerializer.Deserialize<T>(await Client.GetStringAsync(url));

    /// <summary>
    /// The first value of a query on the station's SQLite file
    /// </summary>
    public object Sql(string sql, object param = null)
    {
        using var connection = new SqliteConnection("Data Source=" + DbFile);
        return connection.ExecuteScalar(sql, param);
    }

    /// <summary>
    /// Seating and specification imported, the prepared exam given a status (which makes it the active one); its id
    /// </summary>
    public async Task<int> PrepareExamAsync(int status = 1)
    {
        Assert.Equal(HttpStatusCode.OK, (await UploadAsync("api/import/seating", Archives.Seating(Archives.ExamDate))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await UploadAsync("api/import/specification?examDate=2026-12-20",
            Archives.SpecificationArchive(Archives.Specification()))).StatusCode);
        var examId = Convert.ToInt32(Sql("SELECT max(Id) FROM koge_PPEExams"));
        await SetStatusAsync(examId, status);
        return examId;
    }

    public async Task SetStatusAsync(int examId, int status)
    {
        (await PostJsonAsync("api/systemfunctions/updatepreparedexamstatus", new { PreparedExamId = examId, Status = status })).EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Seats the participant with this login at the station for the prepared exam; the place id
    /// </summary>
    public async Task<int> SeatAsync(int examId, string login)
    {
        var placeId = Convert.ToInt32(Sql(@"SELECT p.Id FROM koge_ParticipantsExamPlaces p JOIN pl_ParticipantTests t ON t.Id = p.ParticipantTestID
            JOIN pl_UserInfo u ON u.Id = t.ParticipantId WHERE p.PPEExamsID = @examId AND u.Login = @login", new { login, examId }));
        (await PostJsonAsync("api/participantlogin/updatepreparedexamplace",
            new { preparedExamId = examId, participantExamPlaceId = placeId })).EnsureSuccessStatusCode();
        return placeId;
    }

    /// <summary>
    /// The participant with this login seated, the variant resolved and a new exam work created (then resolved again, as
    /// creating the work clears the cache); the work's id
    /// </summary>
    public async Task<int> StartWorkAsync(int examId, string login)
    {
        await SeatAsync(examId, login);
        var subjectTestId = await Client.GetStringAsync($"api/participantlogin/getsubjecttestid/{examId}");
        var variant = await GetJsonAsync<JsonElement>($"api/exam/test/variant/resolve/{subjectTestId}");
        var response = await PostJsonAsync("api/exam/test/examwork/new", new { VariantId = variant.GetProperty("VariantId").GetInt32() });
        var examWorkId = int.Parse(await response.Content.ReadAsStringAsync());
        await Client.GetStringAsync($"api/exam/test/variant/resolve/{subjectTestId}");
        return examWorkId;
    }

    public Task<HttpResponseMessage> LoginAsync(string userName, string password, string clientId = null)
    {
        return Client.PostAsync("api/Account/login", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["UserName"] = userName, ["Password"] = password, ["ClientId"] = clientId
        }));
    }

    public async Task StopAsync()
    {
        Client.Dispose();
        await _host.StopAsync();
        _host.Dispose();
        // Quartz keeps the logger factory of the first host in a static; the next host in this process needs its own.
        Quartz.Logging.LogContext.SetCurrentLogProvider(Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance);
    }

    public async ValueTask DisposeAsync()
    {
        await StopAsync();
        Directory.Delete(Folder, true);
    }
}
