/*
 * Declares lookups for registering a participant at the station and resolving the active prepared
 * exam. It covers finding a participant by name, document or both, and listing auditoriums, rows,
 * columns and places for seating. It also reads names, KIM numbers and timers, saves and applies
 * data corrections, and closes an exam when the participant is absent. Most members are keyed by
 * prepared exam Id, and a few by participant place or exam work Id. GetActiveUserInfo,
 * GetActivePreparedExamId and GetExecutablePreparedExamId take no key.
 */
using WELSAREX.Models.SelfHosted;
using WELSAREX.Models.SelfHosted.Dto;
using WELSAREX.Web.SelfHosted.Models;

namespace WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

/// <summary>
/// Участники, подготовленные экзамены и учётные данные станции
/// </summary>
public interface IUserInfoRepository
{
    UserInfoModel GetUserInfo(string userName);
    UserInfo GetActiveUserInfo();
    CodeNamedDto<string> VerifyAuthSpecialistUser(string userName);
    /// <summary>
    /// The status is nullable, so callers must handle its absence.
    /// </summary>
    int? GetActivePrepredExamStatus();
    int GetActivePreparedExamId();
    int GetExamWorkIdByPreparedExamId(int preparedExamId);
    void FixCurrentExamStatusID_Geo20211127();
    /// <summary>
    /// Takes the parallel as a Guid, while IExamTestRepository.LoadExamWork takes it as an int.
    /// </summary>
    bool IsSessionClearNeeded(int participantId, int examWorkId, Guid parallelId);

    /// <summary>
    /// The three finders differ only in which fields of the registration value they match on.
    /// </summary>
    FoundParticipant GetUserByFioAndDocument(AnyUserRegister value);
    FoundParticipant GetUserByDocument(AnyUserRegister value);
    FoundParticipant GetUserByFio(AnyUserRegister value);
    int GetDocumentTypeByPreparedExamId(int preparedExamId);
    List<CodeNamedDto<string>> GetAuditoriomListByPreparedExamId(int preparedExamId);
    List<string> GetAuditoriomRowsList(int preparedExamId, int auditoriumId);
    List<NamedDto> GetAuditoriumColsList(int preparedExamId, int auditoriumId, string placeRowNum);
    List<NamedDto> GetAuditoriomPlacesList(int preparedExamId, int auditoriumId);
    ParticipantPlaceInfo GetParticipantFioInfo(int participantPlaceId);
    PreparedExamName GetPreparedExamName(int preparedExamId);
    int GetSubjectTestId(int preparedExamId);
    UserFullName GetCurrentUserFullName(int participantPlaceId);
    UserFullName GetCurrentUserFullNameByPreparedExamId(int preparedExamId);
    string GetKimNumberByPreparedExamId(int preparedExamId);
    int GetParticipantExamPlaceId(int preparedExamId);
    void SaveCorrection(InfoCorrection correction);
    void UpdateUserDataFromCorrection(int preparedExamId);
    void DeleteCorrectionByPreparedExamId(int preparedExamId);
    void UpdateParticipantExamPlaceInPreparedExam(int preparedExamId, int participantExamPlaceId);
    ExamTimers GetTimersData(int examWorkId);
    int GetExecutablePreparedExamId();
    UserNameAndDocument GetUserNameAndDocumentByPreparedExamId(int preparedExamId);
    int CloseExamByAbsenceOfParticipant(int preparedExamId);
    void CloseExamByAbsenceOfParticipantPre(int preparedExamId);
}
