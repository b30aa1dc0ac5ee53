/*
 * Declares reads and writes for an exam work's results, export file names, checksum, publishing
 * and removal flags, and blank and lab-complect confirmations. Almost every member is keyed by
 * exam work Id, so callers pass the work they are showing or exporting.
 */
using WELSAREX.Dal.SelfHosted.Models.ExamResults;
using WELSAREX.Models.SelfHosted;

namespace WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

/// <summary>
/// Результаты экзаменационной работы
/// </summary>
public interface IExamResultsRepository
{
    ExamInfo GetInfo(int examWorkId);
    CountByStatus GetExecutionPercentageForChart(int examWorkId);
    string GetKnowLevel(int examWorkId);
    MarkInfo GetMarkInfo(int examWorkId);
    IEnumerable<Characteristics> GetCharacteristics(int examWorkId);
    int GetFileTasksCount(int examWorkId);
    int GetVoiceTasksCount(int examWorkId);
    bool WasParticipantPresent(int examWorkId);
    string GetDataForCheckSum(int examWorkId);
    void SaveCheckSum(int examWorkId, string checkSum);
    bool EnableChangePublish(int examWorkId);
    void SaveRemoveFromExamBadCause(int examWorkId);
    void SaveRemoveFromExamGoodCause(int examWorkId);
    /// <summary>
    /// Takes a prepared exam Id, unlike the other members, so the caller must resolve that key
    /// first.
    /// </summary>
    void SaveFirstPartFinished(int preparedExamId);
    ExamResultExportFileName GetExamResultExportFileName(int examWorkId);
    ExamResultExportFileName GetExamResultExportFileNameInfo(int examWorkId);
    void RemoveVoiceAnswersActiveExam(int examWorkId);
    void SetFirstPartToBeNotPassed(int examWorkId);
    void ConfirmBlanksAndLabComplect(int examWorkId, bool blanksConfirmed, bool noLabComplectConfirmed);
    void SetIsVoicePartDismissed(int examWorkId, bool isVoicePartDismissed);
}
