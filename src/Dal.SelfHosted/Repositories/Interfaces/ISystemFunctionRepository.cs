/*
 * Declares station-level operations: logging messages per user, checking activation codes against
 * a prepared exam, setting prepared exam status, and adjusting voice-part answers and audio work
 * time.
 */
namespace WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

/// <summary>
/// Системные функции станции
/// </summary>
public interface ISystemFunctionRepository
{
    void LogMessage(string message, int userId);
    bool IsActivationCodeValid(string code, int preparedExamId);
    bool IsActivationParticipantCodeValid(string code, int preparedExamId);
    void UpdatePreparedExamStatus(int preparedExamId, int status);
    void UpdateVoicePartAnswersStatus(int examWorkId);
    void AddWorkTimeForAudio(int examWorkId);
}
