/*
 * Runs work passed through one instance under a single lock, one call at a time; a thread that
 * already holds the lock may re-enter it.
 */
namespace WELSAREX.Dal.SelfHosted.Configuration;

public class DbGate : IDbGate
{
    private readonly object _sync = new object();

    public T Pass<T>(Func<T> work)
    {
        lock (_sync)
        {
            return work();
        }
    }
}
