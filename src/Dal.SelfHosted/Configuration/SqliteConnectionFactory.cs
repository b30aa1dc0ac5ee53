/*
 * Opens SQLite connections from one connection string. The static constructor registers the Guid
 * handler once, before the first factory is used.
 */
using Microsoft.Data.Sqlite;

namespace WELSAREX.Dal.SelfHosted.Configuration;

public class SqliteConnectionFactory : ISqliteConnectionFactory
{
    private readonly string _connectionString;

    static SqliteConnectionFactory()
    {
        GuidTypeHandler.Register();
    }

    public SqliteConnectionFactory(string connectionString)
    {
        _connectionString = connectionString;
    }

    public SqliteConnection Open()
    {
        // Returned already open; the caller owns it and must dispose it.
        var connection = new SqliteConnection(_connectionString);
        connection.Open();
        return connection;
    }
}
