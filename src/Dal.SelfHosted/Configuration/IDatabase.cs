using System.Data;

namespace WELSAREX.Dal.SelfHosted.Configuration;

/// <summary>
/// Запросы к БД через Dapper
/// </summary>
public interface IDatabase
{
    /// <summary>
    /// Выполняет действия в одной транзакции; исключение откатывает её целиком
    /// </summary>
    void InTransaction(Action<IDbConnection, IDbTransaction> work);
    T InTransaction<T>(Func<IDbConnection, IDbTransaction, T> work);
    List<T> Query<T>(string sql, object param = null);
    T QueryFirstOrDefault<T>(string sql, object param = null);
    int Execute(string sql, object param = null);
}
