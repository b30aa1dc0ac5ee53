using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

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
