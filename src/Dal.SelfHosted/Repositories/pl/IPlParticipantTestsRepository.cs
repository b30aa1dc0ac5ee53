namespace WELSAREX.Dal.SelfHosted.Repositories.pl;

/// <summary>
/// Тестирования участников
/// </summary>
public interface IPlParticipantTestsRepository
{
    object Get(int id);
}
