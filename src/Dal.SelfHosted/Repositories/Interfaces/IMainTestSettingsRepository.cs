/*
 * Declares test settings lookup, reachable from either an exam work Id or a subject test Id.
 */
using WELSAREX.Models.SelfHosted;

namespace WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

/// <summary>
/// Настройки тестов
/// </summary>
public interface IMainTestSettingsRepository
{
    MainTestSettings GetByExamWorkId(int examWorkId);
    MainTestSettings GetBySubjectTestId(int subjectTestId);
}
