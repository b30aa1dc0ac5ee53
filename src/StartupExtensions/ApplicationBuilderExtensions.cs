/*
 * Prepares the SQLite database at startup. It creates the file if it is absent, checks that a
 * connection works, then creates the schema if it is missing. The steps run in that order because
 * each one depends on the one before. All work goes through IDbUtils, taken from a temporary
 * scope, and any failure is logged and rethrown so startup stops.
 */
using Microsoft.AspNetCore.Builder;
using WELSAREX.Dal.SelfHosted.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using WELSAREX.Web.SelfHosted.Services;

namespace WELSAREX.Web.SelfHosted.StartupExtensions
{
    public static class ApplicationBuilderExtensions
    {
        public static void EnsureSqliteDatabaseInitialized(this IApplicationBuilder app, string dbFileName)
        {
            // The scope lets scoped registrations be resolved outside a request, and it disposes
            // them when the method ends.
            using (IServiceScope scope = app.ApplicationServices.CreateScope())
            {
                IDbUtils dbUtils = scope.ServiceProvider.GetRequiredService<IDbUtils>();

                try
                {
                    LogService.Log.Warn($"SQLite DB path: {dbFileName}");

                    // создаём файл БД, если его нет
                    if (!System.IO.File.Exists(dbFileName))
                    {
                        LogService.Log.Warn($"База данных не найдена. Создаём БД {dbFileName}");
                        dbUtils.CreateDatabase(dbFileName);    // SQLite: создаёт файл
                        LogService.Log.Warn($"База данных {dbFileName} успешно создана");
                    }
                    else
                    {
                        LogService.Log.Warn($"Файл БД найден: {dbFileName}");
                    }

                    // An unreachable database stops startup with InvalidOperationException before
                    // any schema work.
                    if (!dbUtils.CheckDbConnection())
                    {
                        LogService.Log.Error($"Подключиться к базе {dbFileName} не удалось");
                        throw new InvalidOperationException("SQLite connection failed for " + dbFileName);
                    }

                    if (!dbUtils.CheckExistDatabaseStructure())
                    {
                        LogService.Log.Warn("Создаём структуру БД");
                        dbUtils.CreateDatabaseStructure();
                        LogService.Log.Warn("Структура БД успешно создана");
                    }
                    else
                    {
                        LogService.Log.Warn("Структура БД уже существует");
                    }
                }
                catch (Exception ex)
                {
                    LogService.Log.Error($"Ошибка при подключении к БД: {ex}");
                    // A bare throw keeps the original stack trace; the connection failure thrown
                    // above also passes through this handler.
                    throw;
                }
            }
        }
    }
}
