/*
 * Starts the self-hosted station and checks its health endpoint, its login page, and that the
 * SQLite file it creates keeps rows across a stop and restart of the same host.
 */
using Microsoft.Data.Sqlite;
using Xunit;

namespace WELSAREX.Web.SelfHosted.Tests;

public class StartupTests
{
    [Fact]
    public async Task HealthCheckAnswersOkAndLoginPageRenders()
    {
        await using var station = await StationHost.StartAsync();

        Assert.Equal("{\"result\":\"ok\"}", await station.Client.GetStringAsync("api/healthcheck"));
        var login = await station.Client.GetStringAsync("login");
        // The login page form posts to the account login endpoint.
        Assert.Contains("action=\"/api/Account/login\"", login);
    }

    [Fact]
    public async Task FirstStartCreatesDatabaseAndSecondStartKeepsRows()
    {
        // No await using here, because the same host is stopped, started again and disposed by
        // hand.
        var station = await StationHost.StartAsync();
        Assert.True(File.Exists(station.DbFile));
        using (var connection = new SqliteConnection("Data Source=" + station.DbFile))
        {
            connection.Open();
            using var insert = connection.CreateCommand();
            // A row is written through a separate connection to the database file, outside the web
            // API.
            insert.CommandText = "INSERT INTO koge_PPE (Code, Name) VALUES (12, 'ППЭ')";
            insert.ExecuteNonQuery();
        }
        await station.StopAsync();

        // Restarting must reuse the existing file rather than rebuild it, so the inserted row is
        // still there.
        await station.StartAsync();
        using (var connection = new SqliteConnection("Data Source=" + station.DbFile))
        {
            connection.Open();
            using var select = connection.CreateCommand();
            select.CommandText = "SELECT Name FROM koge_PPE WHERE Code = 12";
            Assert.Equal("ППЭ", select.ExecuteScalar());
        }
        await station.DisposeAsync();
    }
}
