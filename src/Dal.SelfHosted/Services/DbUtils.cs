/*
 * Prepares the station's SQLite database: making its folder, testing a connection, and creating or
 * checking the schema from a script embedded in the assembly. Every method opens and disposes its
 * own factory connection.
 */
using System.Text.RegularExpressions;
using Dapper;
using WELSAREX.Dal.SelfHosted.Configuration;

namespace WELSAREX.Dal.SelfHosted.Services;

public class DbUtils : IDbUtils
{
    private readonly ISqliteConnectionFactory _connectionFactory;

    public DbUtils(ISqliteConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory;
    }

    /// <summary>
    /// SQLite создаёт файл при первом открытии; папку создаём сами
    /// </summary>
    public void CreateDatabase(string dbFileName)
    {
        // GetFullPath comes first so a bare file name still yields a folder. The factory's
        // connection must point at this file for the open below to create it.
        var folder = Path.GetDirectoryName(Path.GetFullPath(dbFileName));
        Directory.CreateDirectory(folder);
        using var connection = _connectionFactory.Open();
    }

    public bool CheckDbConnection()
    {
        try
        {
            using var connection = _connectionFactory.Open();
            return connection.ExecuteScalar<long>("SELECT 1") == 1;
        }
        catch (Exception)
        {
            // Any exception while opening or querying is reported as false.
            return false;
        }
    }

    /// <summary>
    /// Структура есть, когда в файле есть все таблицы скрипта
    /// </summary>
    public bool CheckExistDatabaseStructure()
    {
        // Only names after CREATE TABLE IF NOT EXISTS are counted, so a script with three such
        // tables against a file holding two gives false.
        var tables = Regex.Matches(SchemaScript(), @"CREATE TABLE IF NOT EXISTS (\w+)").Select(m => m.Groups[1].Value).ToList();
        using var connection = _connectionFactory.Open();
        var existing = connection.ExecuteScalar<long>(
            "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name IN @tables", new { tables });
        return existing == tables.Count;
    }

    public void CreateDatabaseStructure()
    {
        using var connection = _connectionFactory.Open();
        connection.Execute(SchemaScript());
    }

    private static string SchemaScript()
    {
        // A missing resource gives a null stream, and the StreamReader constructor then throws.
        using var stream = typeof(DbUtils).Assembly.GetManifestResourceStream("WELSAREX.Dal.SelfHosted.Schema.sql");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
