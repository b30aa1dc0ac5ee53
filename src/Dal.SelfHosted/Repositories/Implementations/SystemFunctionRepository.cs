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
        _db.Execute("INSERT INTO SystemLog (UserId, Message, Created) VALUES (@userId, @message, @now)", new { message, userId, now = DateTime.UtcNow });
    }

    /// <summary>
    /// Код организатора подготовленного экзамена (код активации из архива рассадки)
    /// </summary>
    public bool IsActivationCodeValid(string code, int preparedExamId)
    {
        return _db.QueryFirstOrDefault<long>(@"
            SELECT count(*) FROM koge_PPEExams e JOIN koge_ActivationCodes c ON c.Id = e.ActivationCodeID
             WHERE e.Id = @preparedExamId AND c.Code = @code", new { code, preparedExamId }) > 0;
    }

    /// <summary>
    /// Код участника на посадочном месте подготовленного экзамена
    /// </summary>
    public bool IsActivationParticipantCodeValid(string code, int preparedExamId)
    {
        return _db.QueryFirstOrDefault<long>(@"
            SELECT count(*) FROM koge_PPEExams e
              JOIN koge_ParticipantsExamPlaces p ON p.Id = e.ParticipantExamPlaceId
              JOIN koge_ActivationCodes c ON c.Id = p.ParticipantPasswordID
             WHERE e.Id = @preparedExamId AND c.Code = @code", new { code, preparedExamId }) > 0;
    }

    /// <summary>
    /// Ставит статус подготовленного экзамена; этот экзамен становится активным
    /// </summary>
    public void UpdatePreparedExamStatus(int preparedExamId, int status)
    {
        _db.Execute("UPDATE koge_PPEExams SET StatusId = @status, StatusChanged = @now WHERE Id = @preparedExamId",
            new { preparedExamId, status, now = DateTime.UtcNow });
    }

    /// <summary>
    /// Отмечает ответы на голосовые задания работы принятыми (Status 1)
    /// </summary>
    public void UpdateVoicePartAnswersStatus(int examWorkId)
    {
        _db.Execute(@"
            UPDATE ExamWorkAnswers SET Status = 1
             WHERE ExamWorkId = @examWorkId AND VariantTaskId IN (SELECT Id FROM kim_VariantTasks WHERE IsVoice = 1)", new { examWorkId });
    }

    /// <summary>
    /// Добавляет к оставшемуся времени работы время на аудиочасть из настроек теста
    /// </summary>
    public void AddWorkTimeForAudio(int examWorkId)
    {
        _db.Execute($@"
            UPDATE ExamDurations SET RemainingSeconds = RemainingSeconds + (
                SELECT COALESCE(ts.AudioDuration, 0) * 60 FROM {ExamSql.WorkSchedule} {ExamSql.TestSettingsOfSchedule}
                 WHERE w.Id = @examWorkId)
             WHERE ExamWorkId = @examWorkId", new { examWorkId });
    }
}
