namespace WELSAREX.Dal.SelfHosted.Configuration;

/// <summary>
/// Пропускает к файлу БД по одному: SQLite допускает одного писателя
/// </summary>
public interface IDbGate
{
    T Pass<T>(Func<T> work);
}
