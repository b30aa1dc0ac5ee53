using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

namespace WELSAREX.Dal.SelfHosted.Repositories.Implementations;

public class SystemFunctionRepository : ISystemFunctionRepository
{
    private readonly IDatabase _db;

    public SystemFunctionRepository(IDatabase db)
    {
        _db = db;
    }

    public void LogMessage(string message, int userId)
    {
        throw new NotImplementedException();
    }

    public bool IsActivationCodeValid(string code, int preparedExamId)
    {
        throw new NotImplementedException();
    }

    public bool IsActivationParticipantCodeValid(string code, int preparedExamId)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Ставит статус подготовленного экзамена; этот экзамен становится активным
    /// </summary>
    public void UpdatePreparedExamStatus(int preparedExamId, int status)
    {
        _db.Execute("UPDATE koge_PPEExams SET StatusId = @status, StatusChanged = @now WHERE Id = @preparedExamId",
            new { preparedExamId, status, now = DateTime.UtcNow });
    }

    public void UpdateVoicePartAnswersStatus(int examWorkId)
    {
        throw new NotImplementedException();
    }

    public void AddWorkTimeForAudio(int examWorkId)
    {
        throw new NotImplementedException();
    }
}
