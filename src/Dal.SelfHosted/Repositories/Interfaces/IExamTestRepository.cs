/*
 * Declares the data access for a participant's exam session at the station. It covers identifying
 * the participant and seat, resolving a variant and its task texts, creating, loading and
 * finishing the exam work, and saving answers, blanks and checksums. It also tracks the exam
 * duration and manages map entries. Members such as GetParticipantInfo, GetActiveExamStarted,
 * ClearExamDuration and DecreaseExamDuration take no key, so a caller cannot point them at a
 * particular exam.
 */
using WELSAREX.Models.SelfHosted;
using WELSAREX.Models.SelfHosted.Dto;
using WELSAREX.Models.SelfHosted.SystemFunctions;

namespace WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

/// <summary>
/// Экзамен участника: вариант, работа, ответы, бланки, длительность
/// </summary>
public interface IExamTestRepository
{
    ParticipantInfo GetParticipantInfo();
    IEnumerable<ParticipantPlaceInfo> GetAllPlacesInPreparedAuditorium();
    void SaveKimNumberFileId(int preparedExamId, int fileId);
    void SaveVoiceIsFirst(int preparedExamId, bool voiceIsFirst);
    ActiveExamStartedEntity GetActiveExamStarted();

    int? GetSubjecttestByParticipantTest(int participantTestId);
    TestDescription GetTestDescription(int subjectTestId);
    int GetSubjectTestId(int examWorkId);
    bool CheckActivationCode(string activationCode);
    int GetTimeBeforeExamWorkByParticipantTestId(int participantTestId);
    SelectVariant ResolveVariant(string login, int subjectTestId);
    List<TaskTextHtml> GetTaskTextHtmlByVariant(int variantId);
    /// <summary>
    /// The new work Id is nullable, so callers must handle a missing result before loading the
    /// work.
    /// </summary>
    int? NewExamWork(string login, int participantId, int participantTestId, int variantId, int duration);
    void SetExamToFinishedByEndOfPassedTime(int examWorkId);
    ExamWork LoadExamWork(int participantId, int examWorkId, int parallelId);
    void FinishExamWork(int participantId, int examWorkId, int status);
    /// <summary>
    /// These blank-related members take the exam work Id as long, while the rest use int.
    /// </summary>
    void SetUseBlanks(int participantId, long examWorkId, bool? useBlanks);
    void SaveComplectName(long examWorkId, string complectName);
    List<string> GetExamWorkBlanks(long examWorkId);
    void NewBlank(long examWorkId, string blankNumber);
    /// <summary>
    /// Keys answers by registration code, whereas SaveAnswer and UpdateAnswer key by participant Id
    /// and return a nullable Id.
    /// </summary>
    void SaveAnswers(string registrationCode, ParticipantAnswer[] answers);
    int? SaveAnswer(int participantId, ParticipantAnswer answer);
    int? UpdateAnswer(int participantId, ParticipantAnswer answer);
    void CreateCheckSum(CheckSum model);
    void CreateExamDuration(int examWorkId);
    void ClearExamDuration();
    void DecreaseExamDuration();
    void SaveLocalTimerValue(int examWorkId, int value);
    IEnumerable<MapEntity> MapList();
    int SaveMapEntity(MapEntity mapEntity);
    void UpdateMapEntity(MapEntity mapEntity);
    MapsSettings GetMapsettings();
    void ExportMapList();
}
