using Microsoft.Extensions.DependencyInjection;
using WELSAREX.Dal.SelfHosted.Repositories.Implementations;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

namespace WELSAREX.Dal.SelfHosted;

/// <summary>
/// Регистрация репозиториев
/// </summary>
public static class DalServiceCollectionExtensions
{
    public static IServiceCollection AddRepositories(this IServiceCollection services)
    {
        services.AddScoped<ISystemFunctionRepository, SystemFunctionRepository>();
        return services;
    }
}
