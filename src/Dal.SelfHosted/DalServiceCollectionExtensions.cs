/*
 * Registers each repository interface with its implementation as scoped, so one instance serves a
 * whole DI scope and is shared by everything resolved in that scope. The constructors need
 * IDatabase, which must be registered elsewhere for resolution to succeed. ExamTestRepository also
 * needs ISystemFunctionRepository, which is registered here. The same collection is returned so
 * registrations can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using WELSAREX.Dal.SelfHosted.Repositories.Implementations;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Dal.SelfHosted.Repositories.pl;

namespace WELSAREX.Dal.SelfHosted;

/// <summary>
/// Регистрация репозиториев
/// </summary>
public static class DalServiceCollectionExtensions
{
    public static IServiceCollection AddRepositories(this IServiceCollection services)
    {
        services.AddScoped<ISystemFunctionRepository, SystemFunctionRepository>();
        services.AddScoped<IUserInfoRepository, UserInfoRepository>();
        services.AddScoped<IUserRepository, UserRepository>();
        services.AddScoped<IExamSetUpRepository, ExamSetUpRepository>();
        services.AddScoped<IExamTestRepository, ExamTestRepository>();
        services.AddScoped<IPlParticipantTestsRepository, PlParticipantTestsRepository>();
        services.AddScoped<IMainTestSettingsRepository, MainTestSettingsRepository>();
        services.AddScoped<IExamResultsRepository, ExamResultsRepository>();
        services.AddScoped<IExamWorkRepository, ExamWorkRepository>();
        services.AddScoped<ITaskRepository, TaskRepository>();
        services.AddScoped<IKogeDataExportRepository, KogeDataExportRepository>();
        services.AddScoped<IKimFilesRepository, KimFilesRepository>();
        services.AddScoped<IKimTemplateRepository, KimTemplateRepository>();
        services.AddScoped<ISpecificationUploadRepository, SpecificationUploadRepository>();
        return services;
    }
}
