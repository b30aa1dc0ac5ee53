using Microsoft.Data.Sqlite;

namespace WELSAREX.Dal.SelfHosted.Configuration;

/// <summary>
/// Открывает соединения с файлом SQLite
/// </summary>
public interface ISqliteConnectionFactory
{
    SqliteConnection Open();
}
