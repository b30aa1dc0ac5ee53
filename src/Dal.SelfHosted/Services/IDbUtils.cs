namespace WELSAREX.Dal.SelfHosted.Services;

/// <summary>
/// Создание и проверка файла БД и его структуры
/// </summary>
public interface IDbUtils
{
    void CreateDatabase(string dbFileName);
    bool CheckDbConnection();
    bool CheckExistDatabaseStructure();
    void CreateDatabaseStructure();
}
