/*
 * Declares reading one participant test row by its Id.
 */
using WELSAREX.Dal.SelfHosted.Models.KogeDto;

namespace WELSAREX.Dal.SelfHosted.Repositories.pl;

/// <summary>
/// Тестирования участников
/// </summary>
public interface IPlParticipantTestsRepository
{
    pl_ParticipantTests Get(int id);
}
