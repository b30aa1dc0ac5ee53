/*
 * Runs every database call under the IDbGate lock on a freshly opened SQLite connection, which is
 * disposed when the call ends, so no connection outlives a call. Query, QueryFirstOrDefault and
 * Execute go through Run. Both InTransaction overloads go through the generic one, which commits
 * only after the work returns; if the work throws, Commit is skipped and disposing the transaction
 * rolls it back.
 */
using System.Data;
using Dapper;

namespace WELSAREX.Dal.SelfHosted.Configuration;

public class DapperSqliteDatabase : IDatabase
{
    /// <summary>
    /// Supplies a new open connection for every call; this class keeps no connection between calls.
    /// </summary>
    private readonly ISqliteConnectionFactory _connectionFactory;
    private readonly IDbGate _gate;

    public DapperSqliteDatabase(ISqliteConnectionFactory connectionFactory, IDbGate gate)
    {
        _connectionFactory = connectionFactory;
        _gate = gate;
    }

    public void InTransaction(Action<IDbConnection, IDbTransaction> work)
    {
        InTransaction<object>((con, tx) =>
        {
            work(con, tx);
            return null;
        });
    }

    /// <summary>
    /// Work must use the connection and transaction it is given. A nested call through this class
    /// re-enters the lock on the same thread but opens a second connection outside the transaction.
    /// </summary>
    public T InTransaction<T>(Func<IDbConnection, IDbTransaction, T> work)
    {
        return _gate.Pass(() =>
        {
            using var connection = _connectionFactory.Open();
            using var transaction = connection.BeginTransaction();
            var result = work(connection, transaction);
            transaction.Commit();
            return result;
        });
    }

    public List<T> Query<T>(string sql, object param = null)
    {
        // ToList reads all rows inside the gate, before the connection is disposed.
        return Run(con => con.Query<T>(sql, param).ToList());
    }

    public T QueryFirstOrDefault<T>(string sql, object param = null)
    {
        return Run(con => con.QueryFirstOrDefault<T>(sql, param));
    }

    public int Execute(string sql, object param = null)
    {
        return Run(con => con.Execute(sql, param));
    }

    private T Run<T>(Func<IDbConnection, T> work)
    {
        return _gate.Pass(() =>
        {
            using var connection = _connectionFactory.Open();
            return work(connection);
        });
    }
}
