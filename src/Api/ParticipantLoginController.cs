/*
 * Serves the participant check-in flow over HTTP. Its endpoints find a participant by name and/or
 * identity document, validate name parts and document series and numbers, list the auditoriums,
 * rows, columns and seats of a prepared exam, record and apply data corrections, and close or time
 * the exam. Nearly every action hands off to one of three injected repositories, and the user-info
 * repository does most of the work. The controller keeps no state between calls beyond its fixed
 * table of document validators keyed by document type id. Lookups answer 200 with a projection of
 * the participant, or 204 when nothing matches, so clients must read 204 as "not found".
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Models.SelfHosted;
using WELSAREX.Models.SelfHosted.Dto;
using WELSAREX.Models.SelfHosted.Enums;
using WELSAREX.Web.SelfHosted.DocumentsValidators;
using WELSAREX.Web.SelfHosted.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WELSAREX.Web.SelfHosted.Api
{
    /// <summary>
    /// Each action's own Route is appended to this prefix, so the first lookup is reached at
    /// api/participantlogin/findbyfioanddocument.
    /// </summary>
    [Route("api/participantlogin")]
    public class ParticipantLoginController : Controller
    {
        private readonly IExamTestRepository _examTestRepository;
        private readonly IUserInfoRepository _userInfoRepository;
        private readonly IExamSetUpRepository _examSetUpRepository;
        /// <summary>
        /// Named after this class. Only UpdateFromCorrection and SaveVoiceIsFirst use it, logging
        /// their input and any exception before rethrowing.
        /// </summary>
        private readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        public ParticipantLoginController(IExamTestRepository examTestRepository, IUserInfoRepository userInfoRepository, IExamSetUpRepository examSetUpRepository)
        {
            _userInfoRepository = userInfoRepository;
            _examTestRepository = examTestRepository;
            _examSetUpRepository = examSetUpRepository;
        }


        /// <summary>
        /// Поиск информации о пользователе по ФИО и документу
        /// </summary>
        [Route("findbyfioanddocument")]
        [HttpPost]
        public IActionResult FindByFioAndDocument([FromBody]AnyUserRegister value)
        {
            // The repository returns null when no participant matches both the name and the
            // document in the body, and that null drives the 204 branch below.
            var userInfo = _userInfoRepository.GetUserByFioAndDocument(value);

            if (userInfo != null)
            {
                // Copies only identity, schooling and exam-assignment fields into an anonymous
                // object, so the JSON shape stays fixed whatever else the entity holds. All three
                // lookup actions return this same shape.
                var user = new
                {
                    userInfo.Id,
                    userInfo.Name,
                    userInfo.Surname,
                    userInfo.SecondName,
                    userInfo.DocumentNumber,
                    userInfo.DocumentSeries,
                    userInfo.DocumentType,
                    userInfo.Class,
                    userInfo.School,
                    userInfo.ExamId,
                    userInfo.ParticipantExamPlaceId
                };

                return Ok(user);
            }

            // An empty 204, not 404, signals no match, and the other two lookups follow the same
            // convention.
            return NoContent();
        }

        /// <summary>
        /// Поиск информации о пользователе по документу
        /// </summary>
        [Route("finddocument")]
        [HttpPost]
        public IActionResult FindDocument([FromBody]AnyUserRegister value)
        {
            // Same flow and response shape as FindByFioAndDocument, but the repository matches on
            // the document fields alone.
            var userInfo = _userInfoRepository.GetUserByDocument(value);

            if (userInfo != null)
            {
                var user = new
                {
                    userInfo.Id,
                    userInfo.Name,
                    userInfo.Surname,
                    userInfo.SecondName,
                    userInfo.DocumentNumber,
                    userInfo.DocumentSeries,
                    userInfo.DocumentType,
                    userInfo.Class,
                    userInfo.School,
                    userInfo.ExamId,
                    userInfo.ParticipantExamPlaceId

                };

                return Ok(user);
            }

            return NoContent();
        }

        /// <summary>
        /// Поиск информации о пользователе по ФИО
        /// </summary>
        [Route("findfio")]
        [HttpPost]
        public IActionResult FindFio([FromBody]AnyUserRegister value)
        {
            // Matches on the name fields alone. The projection and the 204-on-miss behaviour are
            // the same as in the other two lookups.
            var userInfo = _userInfoRepository.GetUserByFio(value);

            if (userInfo != null)
            {
                var user = new
                {
                    userInfo.Id,
                    userInfo.Name,
                    userInfo.Surname,
                    userInfo.SecondName,
                    userInfo.DocumentNumber,
                    userInfo.DocumentSeries,
                    userInfo.DocumentType,
                    userInfo.Class,
                    userInfo.School,
                    userInfo.ExamId,
                    userInfo.ParticipantExamPlaceId
                };

                return Ok(user);
            }

            return NoContent();
        }

        /// <summary>
        /// Maps a document type id to the validator for that type's series and number format.
        /// Several ids share one validator class: 4, 5, 8 and 9 all use ZagranDocumentValidator.
        /// Ids absent here, such as 3, 10 or 15, fall back to entry 0 in both validate actions,
        /// which index _validators[0] directly, so that entry must stay present. The table is built
        /// again for every controller instance.
        /// </summary>
        Dictionary<int, IDocumentValidator> _validators = new Dictionary<int, IDocumentValidator>
            {
                { 0, new CommonDocumentValidator() },
                { 1, new PassportDocumentValidator() },
                { 2, new VremennoeUdostoverenieDocumentValidator() },
                { 4, new ZagranDocumentValidator() },
                { 5, new ZagranDocumentValidator() },
                { 6, new PassportInostrannogoDocumentValidator() },
                { 7, new PassportInostrannogoDocumentValidator() },
                { 8, new ZagranDocumentValidator() },
                { 9, new ZagranDocumentValidator() },
                { 11, new VoennikDocumentValidator() },
                { 12, new VremennoeProzhivanieDocumentValidator() },
                { 13, new VremennoeProzhivanieDocumentValidator() },
                { 14, new IdentityCardDocumentValidator() },
                { 16, new VremennoeUbezhisheDocumentValidator() },
            };

        /// <summary>
        /// Проверка отдельной ФИО
        /// </summary>
        [Route("validatefio")]
        [HttpGet]
        public IActionResult ValidateFioPart(string fioPart, bool isSecondName)
        {
            FioValidator validator = new FioValidator();

            var isValid = validator.Validate(fioPart, isSecondName);

            // A valid part answers 200 with an empty body and an invalid one answers 204. The
            // client therefore reads the status code, unlike ValidateDocument, which sends a
            // boolean body.
            if (isValid)
            {
                return Ok();
            }

            return NoContent();
        }

        /// <summary>
        /// Проверка документа
        /// </summary>
        [Route("validatedocument")]
        [HttpGet]
        public IActionResult ValidateDocument(string series, string number, int type)
        {
            // Unknown type ids fall back to entry 0. For example, type 4 yields
            // ZagranDocumentValidator and type 3 yields CommonDocumentValidator. _validators[0] is
            // evaluated on every call, even when the type is found.
            var validator = _validators.GetValueOrDefault(type, _validators[0]);

            var isValid = validator.Validate(series, number);

            // Always 200; validity travels in the body as JSON true or false.
            return Ok(isValid);
        }

        /// <summary>
        /// Проверка документа по id подготовленного экзамена
        /// </summary>
        [Route("validatedocumentbyexamid")]
        [HttpGet]
        public IActionResult ValidateDocumentByExamId(string series, string number, int examId)
        {
            // The document type comes from the stored data for the prepared exam rather than from
            // the caller. The same lookup-with-fallback as ValidateDocument then applies.
            var typeid = _userInfoRepository.GetDocumentTypeByPreparedExamId(examId);
            var validator = _validators.GetValueOrDefault(typeid, _validators[0]);

            var isValid = validator.Validate(series, number);
            return Ok(isValid);
        }

        /// <summary>
        /// Получение списка номеров аудиторий с помощью id подготовленного экзамена
        /// </summary>
        [Route("getauditoriumlistbypreparedexamid/{examId:int}")]
        [HttpGet]
        public List<CodeNamedDto<string>> GetAuditoriumListByPreparedExamId(int examId)
        {
            var auditoriumList = _userInfoRepository.GetAuditoriomListByPreparedExamId(examId);

            return auditoriumList;
        }

        /// <summary>
        /// Получение ФИО участника с помощью participantplaceid
        /// </summary>
        [Route("getparticipantfioinfo/{participantPlaceId:int}")]
        [HttpGet]
        public object GetParticipantFioInfo(int participantPlaceId)
        {
            var fioInfo = _userInfoRepository.GetParticipantFioInfo(participantPlaceId);
            // Flattens the participant into display strings. For example, surname Ivanov, name
            // Ivan and second name Ivanovich give "Ivanov Ivan Ivanovich"; series 4510 and number
            // 123456 give "4510 - 123456"; row 3 and column A give "3-A". Null parts concatenate
            // as empty strings, so the separators still appear.
            var result = new
            {
                FIO = fioInfo.Surname + " " + fioInfo.Name + " " + fioInfo.SecondName,
                Document = fioInfo.DocumentSeries + " - " + fioInfo.DocumentNumber,
                Auditorium = fioInfo.AuditoriumCode + " - " + fioInfo.AuditoriumName,
                Place = fioInfo.PlaceRowNum + "-" + fioInfo.PlaceColNum
            };

            return result;
        }

        /// <summary>
        /// Получение информации об экзамене с помощью id подготовленного экзамена
        /// </summary>
        [Route("getpreparedexamname/{preparedExamId:int}")]
        [HttpGet]
        public PreparedExamViewModel GetPreparedExamName(int preparedExamId)
        {
            var examInfo = _userInfoRepository.GetPreparedExamName(preparedExamId);

            var result = new PreparedExamViewModel {
                Name = examInfo.Name,
                Date = examInfo.ToString()
            };

            return result;
        }

        /// <summary>
        /// Получение id теста с помощью id подготовленного экзамена
        /// </summary>
        [Route("getsubjecttestid/{preparedExamId:int}")]
        [HttpGet]
        public int GetSubjectTestId(int preparedExamId)
        {
            var SubjectTestId = _userInfoRepository.GetSubjectTestId(preparedExamId);
            return SubjectTestId;
        }

        /// <summary>
        /// Получение имени текущего пользователя по ParticipantPlaceId
        /// </summary>
        [Route("getcurrentusername/{ParticipantPlaceId:int}")]
        [HttpGet]
        public UserFullName GetCurrentUserName(int ParticipantPlaceId)
        {
            return _userInfoRepository.GetCurrentUserFullName(ParticipantPlaceId);
        }

        /// <summary>
        /// Получение имени текущего пользователя по PreparedExamId
        /// </summary>
        [Route("getcurrentusernamebypreparedexamid/{PreparedExamId:int}")]
        [HttpGet]
        public UserFullName GetCurrentUserNameByPreparedExamId(int PreparedExamId)
        {
            return _userInfoRepository.GetCurrentUserFullNameByPreparedExamId(PreparedExamId);
        }

        /// <summary>
        /// Получение номера КИМ по id подготовленного экзамена
        /// </summary>
        [Route("GetKimNumberByPreparedExamId/{preparedExamId:int}")]
        [HttpGet]
        public object GetKimNumberByPreparedExamId(int preparedExamId)
        {
            return _userInfoRepository.GetKimNumberByPreparedExamId(preparedExamId);
        }

        /// <summary>
        /// Получение ОВЗ-статуса
        /// </summary>
        [Route("getpreparedexamisovz/{PreparedExamId:int}")]
        [HttpGet]
        public bool? GetPreparedExamIsOvz(int PreparedExamId)
        {
            return _examSetUpRepository.GetCurrentPlaceNameDto().IsOvz;
        }

        /// <summary>
        /// Получение списка возможных рядов для данной аудитории
        /// </summary>
        [Route("getauditoriumrowslist")]
        [HttpGet]
        public List<string> GetAuditoriomRowsList(int preparedExamId, int auditoriumId)
        {
            return _userInfoRepository.GetAuditoriomRowsList(preparedExamId, auditoriumId);
        }

        /// <summary>
        /// Получение списка возможных колонок для данной аудитории по ряду
        /// </summary>
        [Route("getauditoriumcolslist")]
        [HttpGet]
        public List<NamedDto> GetAuditoriomColsList(int preparedExamId, int auditoriumId, string placeRowNum)
        {
            // placeRowNum narrows the columns to a single row. The values returned by
            // GetAuditoriomRowsList are the rows this action expects.
            return _userInfoRepository.GetAuditoriumColsList(preparedExamId, auditoriumId, placeRowNum);
        }

        /// <summary>
        /// Получение списка возможных мест для данной аудитории
        /// </summary>
        [Route("getauditoriumplaceslist")]
        [HttpGet]
        public List<NamedDto> GetAuditoriomPlacesList(int preparedExamId, int auditoriumId)
        {
            return _userInfoRepository.GetAuditoriomPlacesList(preparedExamId, auditoriumId);
        }

        /// <summary>
        /// Сравнение выполненного запроса с необходимой информацией
        /// </summary>
        [Route("comparefindedids")]
        [HttpGet]
        public IActionResult CompareFindedIds(int examId, int previousParticipantPlaceId, int currentParticipantPlaceId)
        {
            // Starts from Success and downgrades at most once. Different ids from the two searches
            // give DifferentParticipants without a repository call. Only when the ids agree is the
            // stored participant place for examId fetched, and a mismatch there gives
            // DifferentExams. For example, 7, 7 and stored 9 give DifferentExams, while 7 and 8
            // give DifferentParticipants whatever the exam.
            var result = ParticipantPlaceCompareEnum.Success;

            if (previousParticipantPlaceId != currentParticipantPlaceId)
            {
                result = ParticipantPlaceCompareEnum.DifferentParticipants;
            }
            else
            {
                var correctParticipantPlaceId = _userInfoRepository.GetParticipantExamPlaceId(examId);
                if (previousParticipantPlaceId != correctParticipantPlaceId)
                {
                    result = ParticipantPlaceCompareEnum.DifferentExams;
                }
            }

            // The outcome always arrives as an enum value inside a 200, never as an HTTP error
            // status.
            return Ok(result);
        }

        /// <summary>
        /// Сохранение корректировки
        /// </summary>
        [Route("savecorrection")]
        [HttpPost]
        public void SaveCorrection([FromBody]InfoCorrection correction)
        {
            // Only stores the correction; UpdateFromCorrection is the action that applies stored
            // corrections to the participant data.
            _userInfoRepository.SaveCorrection(correction);
        }

        /// <summary>
        /// Обновление данных на основе корректировки
        /// </summary>
        [Route("updatefromcorrection")]
        [HttpPost]
        public void UpdateFromCorrection([FromBody]int PreparedExamId)
        {
            try
            {
                // The id is logged before the repository call so a failure can be matched to its
                // input. The catch uses a bare throw, which keeps the original stack trace and
                // still ends the request with an error response.
                logger.Info("UpdateFromCorrection - " + PreparedExamId);
                _userInfoRepository.UpdateUserDataFromCorrection(PreparedExamId);
            }

            catch (Exception exc)
            {
                logger.Error(exc, "UpdateFromCorrectionIssue");
                throw;
            }
        }

        /// <summary>
        /// Wraps the password so it arrives as a JSON property instead of a bare string body.
        /// </summary>
        public class PasswordModel {
            public string Password { get; set; }
        }

        [Route("CheckTechSpecialistPassword")]
        [HttpPost]
        public bool CheckTechSpecialistPassword([FromBody]PasswordModel model) {
            // True only on an exact, case-sensitive ordinal match with the literal; a null
            // Password gives false.
            return model.Password == "<TECH_SPECIALIST_PASSWORD>"; 
        }

        /// <summary>
        /// Обновление новой аудитории и места
        /// </summary>
        [Route("updatepreparedexamplace")]
        [HttpPost]
        public IActionResult UpdatePreparedExamPlace([FromBody]ParticipantExamPlaceInPreparedExam correction)
        {
            // Both ids are taken from the body. The action answers 200 whenever the repository
            // call returns without throwing.
            _userInfoRepository.UpdateParticipantExamPlaceInPreparedExam(correction.preparedExamId, correction.participantExamPlaceId);

            return Ok();
        }

        [Route("findauditoryandplace")]
        [HttpPost]
        public AuditoriumAndPlaceValidateResult ValidateAuditoriumAndPlace([FromBody]AuditoriumAndPlaceViewModel value)
        {
            AuditoriumAndPlaceValidateResult result = AuditoriumAndPlaceValidateResult.AllFound;

            return result;
        }

        /// <summary>
        /// Удаление корректировок по id подготовленного экзамена
        /// </summary>
        [Route("deletecorrectionbypreparedexamid/{preparedExamId:int}")]
        [HttpDelete]
        public IActionResult DeleteCorrectionByPreparedExamId(int preparedExamId)
        {
            _userInfoRepository.DeleteCorrectionByPreparedExamId(preparedExamId);
            return Ok();
        }

        /// <summary>
        /// Получение данных таймера
        /// </summary>
        [Route("gettimersdata/{ExamWorkID:int}")]
        [HttpGet]
        public ExamTimers GetTimersData(int ExamWorkID)
        {
            return _userInfoRepository.GetTimersData(ExamWorkID);
        }

        /// <summary>
        /// Получение id активного подготовленного экзамена
        /// </summary>
        [Route("getpreparedexamid")]
        [HttpGet]
        public int GetPreparedExamId()
        {
            // Asks the repository for the executable prepared exam. The close actions below use
            // the separate GetActivePreparedExamId query instead.
            return _userInfoRepository.GetExecutablePreparedExamId();
        }

        /// <summary>
        /// Получение ФИО и документа участника по Id подготовленного экзамена
        /// </summary>
        [Route("getusernameanddocumentbypreparedexamid/{PreparedExamId:int}")]
        [HttpGet]
        public UserNameAndDocument GetUserNameAndDocumentByPreparedExamId(int PreparedExamId)
        {
            return _userInfoRepository.GetUserNameAndDocumentByPreparedExamId(PreparedExamId);
        }

        /// <summary>
        /// Закрытие экзамена в связи с отсутствием участника
        /// </summary>
        [Route("closeexambyabsenceofparticipant")]
        [HttpGet]
        public IActionResult CloseExamByAbsenceOfParticipant()
        {
            // The active prepared exam is resolved on the server, so the client sends no id. The
            // repository's close result becomes the 200 body.
            var preparedExamId = this._userInfoRepository.GetActivePreparedExamId();
            var examWorkResult = this._userInfoRepository.CloseExamByAbsenceOfParticipant(preparedExamId);
            return Ok(examWorkResult);
        }

        /// <summary>
        /// Изменение места и закрытие экзамена в связи с отсутствием участника
        /// </summary>
        [Route("closeexambyabsenceofparticipantwithchangeplace/{placeId:int}")]
        [HttpGet]
        public IActionResult CloseExamByAbsenceOfParticipantWithChangePlace(int placeId)
        {
            var preparedExamId = this._userInfoRepository.GetActivePreparedExamId();
            // The place is updated before the close, so the close runs with the new seat already
            // stored.
            this._userInfoRepository.UpdateParticipantExamPlaceInPreparedExam(preparedExamId, placeId);
            var examWorkResult = this._userInfoRepository.CloseExamByAbsenceOfParticipant(preparedExamId);
            return Ok(examWorkResult);
        }

        /// <summary>
        /// Закрытие экзамена в связи с отсутствием участника до seb
        /// </summary>
        [Route("closeexambyabsenceofparticipantpre")]
        [HttpGet]
        public IActionResult CloseExamByAbsenceOfParticipantPre()
        {
            var preparedExamId = this._userInfoRepository.GetActivePreparedExamId();
            // Unlike the two close actions above, this one returns no result body.
            this._userInfoRepository.CloseExamByAbsenceOfParticipantPre(preparedExamId);
            return Ok();
        }

        /// <summary>
        /// Проверка: стартовал ли подготовленный экзамен
        /// </summary>
        [Route("isparticipantexamstarted")]
        [HttpGet]
        public bool IsParticipantExamStarted()
        {
            var participantInfo = this._examTestRepository.GetParticipantInfo();

            // Counts as started whenever ExamStarted holds any value; the time itself is not
            // checked.
            return participantInfo.ExamStarted.HasValue;
        }

        /// <summary>
        /// Получение всех мест в аудитории подготовленного экзамена
        /// </summary>
        [Route("getallplacesinpreparedauditorium")]
        [HttpGet]
        public IEnumerable<object> GetAllPlacesInPreparedAuditorium()
        {
            var places = this._examTestRepository.GetAllPlacesInPreparedAuditorium();

            // Each seat becomes a display row sorted on its "row:column" string with
            // NumericOrdering, so "2:1" comes before "10:1", where ordinal sorting would put it
            // after. ToList materializes the sequence before serialization.
            return places.Select(x => new
            {
                PlaceId = x.PlaceId,
                Name = $"{x.Surname} {x.Name} {x.SecondName}",
                Document = x.DocumentSeries + " - " + x.DocumentNumber,
                Place = x.PlaceRowNum + ":" + x.PlaceColNum,
                Selected = x.Selected
            }).OrderBy(x => x.Place, StringComparer.Create(System.Globalization.CultureInfo.InvariantCulture, System.Globalization.CompareOptions.NumericOrdering)).ToList();
        }

        [Route("savekimnumberfileid")]
        [HttpPost]
        public void SaveKimNumberFileId([FromBody] SaveKimNumberFileIdModel model)
        {
            _examTestRepository.SaveKimNumberFileId(model.PreparedExamId, model.FileId);
        }

        [Route("SaveVoiceIsFirst")]
        [HttpPost]
        public void SaveVoiceIsFirst([FromBody]SaveVoiceIsFirstModel model) {
            try {
                logger.Info($"SaveVoiceIsFirst - {model.PreparedExamId} {model.VoiceIsFirst}");
                // VoiceIsFirst is an integer flag where only 1 means true, so 0, 2 or any other
                // value stores false. A Convert.ToInt32 failure on PreparedExamId is logged and
                // rethrown in the same way as repository errors.
                _examTestRepository.SaveVoiceIsFirst(Convert.ToInt32(model.PreparedExamId), model.VoiceIsFirst == 1);
            }
            catch (Exception exc) {
                logger.Error(exc, "SaveIsVoiceFirstIssue");
                throw;
            }
        }

        [Route("getexamtimepassed")]
        [HttpGet]
        public int GetExamTimePassed()
        {
            ActiveExamStartedEntity info = _examTestRepository.GetActiveExamStarted();

            if (info != null)
            {
                // Compared against DateTime.UtcNow, so ExamStarted must be stored in UTC. The int
                // cast truncates fractional seconds.
                int secondsPassed = (int)DateTime.UtcNow.Subtract(info.ExamStarted).TotalSeconds;

                // Duration is in minutes. Once the elapsed time reaches it, 0 is returned instead
                // of a negative number.
                if (info.Duration * 60 <= secondsPassed)
                    return 0;

                // For example, a Duration of 60 with 1000 seconds elapsed gives 3600 - 1000 = 2600
                // seconds left.
                int timeInSeconds = (info.Duration * 60) - secondsPassed; //оставшееся время экзамена в секундах

                return timeInSeconds;
            }
            
            // No active started exam also yields 0, so this value alone cannot tell "not started"
            // from "time is up".
            return 0;
        }
    }

    /// <summary>
    /// Request body for the findauditoryandplace action; its four string properties bind from JSON
    /// fields of the same names.
    /// </summary>
    public class AuditoriumAndPlaceViewModel
    {
        public string AuditoriumNumber { get; set; }

        public string AuditoriumName { get; set; }

        public string PlaceRow { get; set; }

        public string PlaceLetter { get; set; }
    }
}
