/*
 * Serves the HTTP endpoints a participant's exam client calls to take a test: finding the variant,
 * opening or resuming an exam work, answering, pausing, registering answer blanks and finishing,
 * plus a few map and checksum endpoints. Most calls pass straight to the exam repository. The
 * per-user memory cache links the calls together: ResolveVariant stores the participant, parallel
 * and login; NewExamWork or LoadExamWork stores the current exam work; later calls such as
 * SaveAnswer, NewBlank and FinishExamWork read those values back. Calling these out of order
 * leaves cache values empty, so guarded endpoints throw or return null.
 */
using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using WELSAREX.Dal.SelfHosted.Repositories.Implementations;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Dal.SelfHosted.Repositories.pl;
using WELSAREX.Models.SelfHosted;
using WELSAREX.Models.SelfHosted.Enums;
using WELSAREX.Models.SelfHosted.SystemFunctions;
using WELSAREX.Web.SelfHosted.Helpers.CacheService;
using WELSAREX.Web.SelfHosted.Services;
using WELSAREX.Web.SelfHosted.ViewModels;

namespace WELSAREX.Web.SelfHosted.Api
{
    /// <summary>
    /// Класс API для работы с экзаменом
    /// </summary>
    public class ExamTestController : Controller
    {
        /// <summary>
        /// The repositories and the cache service come in through the constructor and are only read
        /// after construction; the cache service holds all per-participant state between requests.
        /// </summary>
        private readonly IExamTestRepository _examTestRepository;
        private readonly IPlParticipantTestsRepository _participantTestsDal;
        private readonly IMainTestSettingsRepository _mainTestSettingsRepository;
        private readonly ISystemFunctionRepository _systemFunctionRepository;
        private readonly IMemoryCacheService _memoryCacheService;
        private readonly IUserInfoRepository _userInfoRepository;

        public ExamTestController(IExamTestRepository examTestRepository, IMemoryCacheService memoryCacheService,
            IUserInfoRepository userInfoRepository, ISystemFunctionRepository systemFunctionRepository,
            IPlParticipantTestsRepository plParticipantTestsRepository, IMainTestSettingsRepository mainTestSettingsRepository)
        {
            _examTestRepository = examTestRepository;
            _participantTestsDal = plParticipantTestsRepository;
            _systemFunctionRepository = systemFunctionRepository;
            _memoryCacheService = memoryCacheService;
            _userInfoRepository = userInfoRepository;
            _mainTestSettingsRepository = mainTestSettingsRepository;
        }

        /// <summary>
        /// Получить предметный тест по тестированию участника
        /// </summary>
        [Route("api/exam/test/examwork/participantTest/subjecttest")]
        [HttpGet]
        public ActionResult<int> GetSubjecttestByParticipantTest()
        {
            // The participant test id comes from the authenticated user's claims, not from the
            // memory cache, so this call works before ResolveVariant has filled the cache.
            var claimsIdentity = (ClaimsIdentity)User.Identity;
            // A missing claim gives a null value, and TryParse then fails, so a missing claim and
            // a non-numeric claim both end in the same 400 response.
            if (!int.TryParse(claimsIdentity.FindFirst("ParticipantTestId")?.Value, out var participantTestId))
            {
                return BadRequest("Participant not found");
            }
            // The repository returns a nullable id; null means no subject test is linked to this
            // participant test, and that is reported as a 400 rather than a 404.
            var subjectTestId = _examTestRepository.GetSubjecttestByParticipantTest(participantTestId);
            if (!subjectTestId.HasValue)
            {
                return BadRequest("Subjecttest not found");
            }
            return subjectTestId.Value;
        }
        /// <summary>
        /// Получить описание экзаменационного теста
        /// </summary>
        [Route("api/exam/test/description/{subjectTestId:int}")]
        [AllowAnonymous]
        [HttpGet]
        public object GetTestDescription(int subjectTestId)
        {
            // Marked AllowAnonymous, so the description can be read before login. The repository
            // result is returned as is and serialized by the framework.
            return _examTestRepository.GetTestDescription(subjectTestId);
        }

        /// <summary>
        /// Получить предметный тест по экзаменационной работе
        /// </summary>
        [Route("api/exam/test/getSubjectTestId/{examWorkId:int}")]
        [AllowAnonymous]
        [HttpGet]
        public object GetSubjectTestId(int examWorkId)
        {
            return _examTestRepository.GetSubjectTestId(examWorkId);
        }

        /// <summary>
        /// Получить информацию о прохождении теста
        /// </summary>
        [Route("api/exam/test/currentParticipantTest/{examWorkId:int}")]
        [HttpGet]
        public object GetCurrentParticipantTest(int examWorkId)
        {
            // Reads the participant test id that ResolveVariant cached. The examWorkId route value
            // is not used in the lookup.
            var participantTestId = _memoryCacheService.GetParticipantTestId();
            return _participantTestsDal.Get(participantTestId.Value);
        }

        /// <summary>
        /// Проверка кода активации
        /// </summary>
        [Route("api/exam/test/checkActivationCode/{activationCode}")]
        [HttpGet]
        public void CheckActivationCode(string activationCode)
        {
            // The id is cached by ResolveVariant, so that call must come first; otherwise this
            // throws and the framework turns the exception into a server error.
            var participantTestId = _memoryCacheService.GetParticipantTestId();
            if (!participantTestId.HasValue)
                throw new Exception("ParticipantTestId not found!");

            // The code is checked by the repository alone; the cached participant test id only
            // acts as a precondition here.
            var success = _examTestRepository.CheckActivationCode(activationCode);

            if (!success)
                throw new Exception("ActivationCode not valid!");
            // The code is cached only after it passes the check, so a failed attempt never
            // replaces an earlier valid code.
            _memoryCacheService.SetActivationCode(activationCode);
        }

        /// <summary>
        /// Узнать время до экзамена
        /// </summary>
        [Route("api/exam/test/examwork/timeBefore")]
        [HttpGet]
        public object GetTimeBeforeExamWork()
        {
            // Same precondition as CheckActivationCode: ResolveVariant must already have cached
            // the participant test id.
            var participantTestId = _memoryCacheService.GetParticipantTestId();
            if (!participantTestId.HasValue)
                throw new Exception("ParticipantTestId not found!");
            var result = _examTestRepository.GetTimeBeforeExamWorkByParticipantTestId(participantTestId.Value);
            return result;
        }

        /// <summary>
        /// Резолвить варианты
        /// </summary>
        [Route("api/exam/test/variant/resolve/{SubjectTestId:int}")]
        [HttpGet]
        public SelectVariant ResolveVariant(int SubjectTestId)
        {
            // Fills the cache that most other endpoints depend on. The participant's ids and login
            // are stored before the variant is resolved, so they are present even when resolution
            // finds no variant.
            var p =_examTestRepository.GetParticipantInfo();
            _memoryCacheService.SetParticipantTestId(p.ParticipantTestId);
            _memoryCacheService.SetParticipantId(p.ParticipantId);
            _memoryCacheService.SetParallelId(p.ParallelId);
            _memoryCacheService.SetLogin(p.Login);
            // The resolved result carries an optional ExamWorkId, an optional VariantId and a
            // ResultCode string. The client gets the whole object back and decides whether to
            // start a new work or load an existing one.
            var selectVariant = _examTestRepository.ResolveVariant(p.Login, SubjectTestId);
            if (selectVariant.ExamWorkId != null)
            {
                // An existing exam work is cached at once, so a following LoadExamWork or
                // FinishExamWork for that id matches the cache.
                _memoryCacheService.SetExamWorkId(selectVariant.ExamWorkId);
            }
            if (selectVariant.VariantId != null)
            {
                // The variant id is cached only for these three result codes, and only when no
                // exam work exists yet. For example, a result of VariantExist with VariantId 7 and
                // no ExamWorkId caches 7, while the same result with an ExamWorkId caches nothing
                // new.
                if (new[] { "VariantExist", "AllVariantFinish", "VariantExistExpert" }.Contains(selectVariant.ResultCode))
                {
                    if (selectVariant.ExamWorkId == null)
                    {
                        _memoryCacheService.SetVariantId(selectVariant.VariantId);
                    }

                }
            }
            return selectVariant;
        }

        /// <summary>
        /// Получить текста задания для варианта
        /// </summary>
        [Route("api/exam/test/variant/{variantId}/taskTextHtml")]
        [HttpGet]
        public object GetTaskTextHtmlByVariant(int variantId)
        {
            // The variant id comes straight from the route and is not compared with the cached
            // variant.
            return _examTestRepository.GetTaskTextHtmlByVariant(variantId);
        }

        /// <summary>
        /// Создать новую работу
        /// </summary>
        [Route("api/exam/test/examwork/new")]
        [HttpPost]
        public int? NewExamWork([FromBody] NewExamWorkParam req)
        {
            // Participant data is read again from the repository rather than from the cache, so
            // this works even if the cache was never filled.
            var p = _examTestRepository.GetParticipantInfo();
            // The starting duration is 90 minutes when IsOvz is true and 0 otherwise. Whole
            // minutes already passed since ExamStarted are subtracted. For example, with IsOvz
            // true and a start 25.9 minutes ago, the cast truncates to 25 and the duration becomes
            // 65.
            var duration = p.IsOvz == true ? 90 : 0;
            if (p.ExamStarted != null)
            {
                var tspassed = DateTime.UtcNow.Subtract(p.ExamStarted.Value);
                var minutespassed = (int)tspassed.TotalMinutes;
                // A start time in the future gives zero or negative minutes, so nothing is
                // subtracted in that case.
                if (minutespassed > 0)
                {
                    duration -= minutespassed;
                }
            }
            // The whole cache is cleared before the new work is created, which drops any pause,
            // previous exam work and cached variant. The new ExamWorkId is stored after the reset
            // so it is not wiped by it.
            _memoryCacheService.Clear();
            var examWorkId = _examTestRepository.NewExamWork(p.Login, p.ParticipantId, p.ParticipantTestId, req.VariantId, duration);
            _memoryCacheService.SetExamWorkId(examWorkId);
            return examWorkId;
        }

        /// <summary>
        /// Завершить работу по истечении времени
        /// </summary>
        [Route("api/exam/test/examwork/timepassed/{id:int}")]
        [HttpGet]
        public IActionResult SetExamWorkEndBecauseOfTimeEnd(int id)
        {
            // Takes the exam work id from the route, with no check against the cached current
            // work.
            _examTestRepository.SetExamToFinishedByEndOfPassedTime(id);
            return Ok();
        }

        /// <summary>
        /// Загрузить работу заново
        /// </summary>
        [Route("api/exam/test/examwork/{id:int}")]
        [HttpGet]
        public ExamWork LoadExamWork(int id)
        {
            try
            {
                // Both ids come from the cache that ResolveVariant filled; if either is missing,
                // the method returns null and caches nothing.
                var participantId = _memoryCacheService.GetParticipantId();
                var parallelId = _memoryCacheService.GetParallelId();
                if (parallelId.HasValue && participantId.HasValue)
                {
                    var examWork = _examTestRepository.LoadExamWork(participantId.Value, id, parallelId.Value);
                    // Test settings are attached after loading, so the cached copy below includes
                    // them.
                    examWork.TestSettings = _mainTestSettingsRepository.GetByExamWorkId(id);
                    // Warning code 5 is added when at least one answer is not a voice answer. Its
                    // meaning is defined by the client, not here.
                    if (examWork.Answers.Any(x => !x.IsVoice))
                        examWork.Warnings.Add(5);
                    _memoryCacheService.SetExamWorkId(id);
                    // The cached exam work is what SaveAnswer checks answer ids against, so
                    // loading a work is required before answers can be saved.
                    _memoryCacheService.SetExamWork(examWork);
                    return examWork;
                }
                return null;
            }
            catch (Exception e)
            {
                // The error is logged and then rethrown unchanged, so the client still gets the
                // failure.
                LogService.Log.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Поставить на паузу
        /// </summary>
        [Route("api/exam/test/examwork/pause")]
        [HttpPost]
        public void SetPause([FromBody] string endPause)
        {
            // The body is a date string parsed with the server's current culture and converted to
            // UTC. A string that cannot be parsed is ignored silently, and any earlier pause value
            // stays in the cache.
            if (DateTime.TryParse(endPause, null,
                System.Globalization.DateTimeStyles.AdjustToUniversal, out DateTime endPauseValue))
            {
                _memoryCacheService.SetExamWorkPauseTill(endPauseValue);
            }
        }

        /// <summary>
        /// Получить время завершения паузы
        /// </summary>
        [Route("api/exam/test/examwork/pause")]
        [HttpGet]
        public DateTime? GetPause()
        {
            // Returns null when no pause was set, or after FinishExamWork with status 10 or
            // NewExamWork cleared it.
            return _memoryCacheService.GetExamWorkPauseTill();
        }

        /// <summary>
        /// Завершить экзаменационную работу
        /// </summary>
        [Route("api/exam/test/examwork/finish/{id:int}/{status}")]
        [HttpPut]
        public void FinishExamWork(int id, int status = 10)
        {
            // The repository is updated only when the route id equals the cached current exam work
            // id; a call for any other id leaves the stored work as it was.
            var participantId = _memoryCacheService.GetParticipantId();
            var examWorkId = _memoryCacheService.GetExamWorkId();
            if (id == examWorkId)
            {
                 _examTestRepository.FinishExamWork(participantId.Value, id, status);
            }

            // Status 10 is the default. With status 10 the cached work, its id and the pause are
            // cleared even when the ids did not match. Any other status keeps the cache, so the
            // same work can still be used.
            if (status == 10)
            {
                _memoryCacheService.SetExamWorkId(null);
                _memoryCacheService.SetExamWork(null);
                _memoryCacheService.SetExamWorkPauseTill(null);
            }
        }

        /// <summary>
        /// Установить признак использования бланков
        /// </summary>
        [Route("api/exam/test/examwork/setuseblanks")]
        [AllowAnonymous]
        [HttpPost]
        public void ExamWorkSetUseBlanks([FromBody] bool? useBlanks)
        {
            // Both ids are read from the cache and dereferenced below, so a current exam work must
            // be cached before this is called.
            var participantId = _memoryCacheService.GetParticipantId();
            var examWorkId = _memoryCacheService.GetExamWorkId();

            LogService.LogMessage(new LogMessage()
            {
                Identifier = "set-use-blanks",
                Message    = $"useBlanks: {useBlanks}",
                Type       = LogMessageType.Info
            });

            _examTestRepository.SetUseBlanks(participantId.Value, examWorkId.Value, useBlanks);
        }

        /// <summary>
        /// Добавить новый бланк ответов для работы.
        /// </summary>
        [Route("api/exam/test/examwork/newblank")]
        [AllowAnonymous]
        [HttpPost]
        public BlankNumberResultViewModel NewBlank([FromBody] BlankNumberViewModel model)
        {
            // Blank registration runs in this order: organiser code, complect name, empty-number
            // shortcut, barcode format, duplicate check, insert. Each failure returns a view model
            // with error flags instead of throwing.
            LogService.LogMessage(new LogMessage
            {
                Identifier = "add-new-blank-start",
                Message = $"Blank: {model.BlankNumber}, {model.ComplectName}",
                Type = LogMessageType.Info
            });

            // The activation code is validated against the currently active prepared exam, which
            // is a different check from CheckActivationCode.
            var currentPreparedExam = _userInfoRepository.GetActivePreparedExamId();
            var isValidCode = _systemFunctionRepository.IsActivationCodeValid(model.ActivationCode, currentPreparedExam);
            if (!isValidCode)
            {
                return new BlankNumberResultViewModel
                {
                    ActivationCodeError = true,
                    BlankNumberError    = false,
                    ErrorMessage        = "Неверный код организатора"
                };
            }

            var examWorkId = _memoryCacheService.GetExamWorkId();

            // The complect name is saved before the barcode is validated, so it is kept even when
            // the barcode is later rejected.
            _examTestRepository.SaveComplectName(examWorkId.Value, model.ComplectName);
            // An empty number means only the complect name is being set; the default view model
            // then reports success with no error flags.
            if (string.IsNullOrEmpty(model.BlankNumber))
            {
                return new BlankNumberResultViewModel();
            }

            var isValidNumber = true;
            // NumberStyles.None rejects signs, spaces and separators, so together with the length
            // test the string must be exactly 13 decimal digits.
            if (model.BlankNumber.Length != 13 || !long.TryParse(model.BlankNumber, System.Globalization.NumberStyles.None, null, out _))
            {
                isValidNumber = false;
            }

            if (isValidNumber)
            {
                // Check digit in the EAN-13 style: the first twelve digits are weighted 1,3,1,3
                // and so on, and the thirteenth must equal (10 - sum mod 10) mod 10. For example,
                // 1280000000005 gives 1·1 + 2·3 + 8·1 = 15, 15 mod 10 = 5, and (10 - 5) mod 10 =
                // 5, which matches the last digit.
                var digits = model.BlankNumber.Select(x => int.Parse(x.ToString())).ToArray();
                var weights = new[] {1, 3};
                var controlSum =
                    digits.Take(12).Select((c, ci) => c * weights[ci % 2 == 0 ? 0 : 1])
                        .Sum() % 10;
                isValidNumber = digits.Last() == (10 - controlSum) % 10;
            }

            if (isValidNumber)
            {
                var digits = model.BlankNumber.Select(x => int.Parse(x.ToString())).ToArray();
                // Besides the checksum, the third digit must be 8; the worked example above passes
                // this test too.
                isValidNumber = digits[2] == 8;
            }

            if (!isValidNumber)
            {
                return new BlankNumberResultViewModel
                {
                    ActivationCodeError = false,
                    BlankNumberError    = true,
                    ErrorMessage        = "Неверный штрих-код бланка"
                };
            }

            // The number was already shown to contain only digits, so Trim changes nothing here;
            // the lookup is an exact match against the blanks already stored for this work.
            var examWorkBlanks = _examTestRepository.GetExamWorkBlanks(examWorkId.Value);
            if (examWorkBlanks.Contains(model.BlankNumber.Trim()))
            {
                return new BlankNumberResultViewModel
                {
                    ActivationCodeError = false,
                    BlankNumberError    = true,
                    ErrorMessage        = "Номер штрих-кода введён ранее"
                };
            }

            LogService.LogMessage(new LogMessage
            {
                Identifier = "add-new-blank-before-db",
                Message = $"Blank: {model.BlankNumber}, examWorkId: {examWorkId.Value}",
                Type = LogMessageType.Info
            });
            // Any repository failure on insert, such as a conflict on the barcode, is logged with
            // its stack trace and returned as a general barcode error instead of being rethrown.
            try
            {
                _examTestRepository.NewBlank(examWorkId.Value, model.BlankNumber);
            }
            catch (Exception e)
            {
                LogService.LogMessage(new LogMessage
                {
                    Identifier = "add-new-blank-after-db",
                    Message = $"Exception: {e.Message}, Stacktrace: {e.StackTrace}",
                    Type = LogMessageType.Error
                });
                return new BlankNumberResultViewModel
                {
                    ActivationCodeError = false,
                    BlankNumberError = true,
                    ErrorMessage = "Невозможно использовать указанный штрихкод"
                };
            }
            
            return new BlankNumberResultViewModel();
        }

        /// <summary>
        /// Сохранить ответы
        /// </summary>
        [HttpPut]
        [AllowAnonymous]
        [Route("api/exam/test/saveanswers")]
        public void SaveAnswers(ParticipantAnswer[] answers, string registrationCode)
        {
            // The answers are tied to the work through the registration code only; the memory
            // cache is not used here.
            _examTestRepository.SaveAnswers(registrationCode, answers);
        }

        /// <summary>
        /// Сохранить ответ
        /// </summary>
        [Route("api/exam/test/saveanswer")]
        [HttpPut]
        public IActionResult SaveAnswer([FromBody] ParticipantAnswer ans)
        {
            HttpResponseMessage rm;
            try
            {
                int? id;
                // The answer is checked against the cached exam work from LoadExamWork. A missing
                // work or an answer id outside that work both throw, and the catch below turns
                // that into a 400.
                var participantId = _memoryCacheService.GetParticipantId();
                var examWork = _memoryCacheService.GetExamWork();
                Console.WriteLine("ExamId" + examWork?.Id + "ExamT" + examWork?.Status);
                if (examWork != null)
                {

                    Console.WriteLine("Here");
                    if (!(examWork.Answers.Exists(o => o.Id == ans.AnswerId)))
                    {
                        throw new Exception("Запрещено отвечать на вопросы не входящие в текущую работу!");
                    }
                }
                else
                {
                    throw new Exception("Не загружена текущая работа!");
                }

                // Clients may send the answer content as a JSON string in HtmlText; it is
                // deserialized only when Answers itself is absent.
                if (ans.Answers == null && ans.HtmlText != null)
                {
                    ans.Answers = JsonConvert.DeserializeObject<AnswerContent>(ans.HtmlText);
                }
                // Answers whose task type code is 11 go to UpdateAnswer; all others, including
                // those with no content at all, go to SaveAnswer.
                if (ans.Answers != null && ans.Answers.TaskType.Code == 11)
                {
                    Console.WriteLine("Updating");
                    id = _examTestRepository.UpdateAnswer(participantId.Value, ans);
                    Console.WriteLine("Updated");

                    rm = new HttpResponseMessage(HttpStatusCode.OK)
                    {
                        ReasonPhrase = id.ToString()
                    };
                }
                else
                {
                    Console.WriteLine("Saving");
                    id = _examTestRepository.SaveAnswer(participantId.Value, ans);
                }
                Console.WriteLine("Saved");

                // The stored answer id is sent back as the response text, with status 200.
                rm = new HttpResponseMessage(HttpStatusCode.OK)
                {
                    ReasonPhrase = id.ToString()
                };

            }
            catch (Exception e)
            {
                // Newlines are replaced because the message is used as the reason text of the
                // response.
                rm = new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    ReasonPhrase = e.Message.Replace(Environment.NewLine, " ")
                };
            }
            // ASP.NET Core would write an HttpResponseMessage as a JSON object with status 200, so its status and reason go out as the response.
            return StatusCode((int)rm.StatusCode, rm.ReasonPhrase);
        }

        /// <summary>
        /// Создать контрольную сумму
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        [Route("api/exam/test/createchecksum")]
        public void CreateCheckSum([FromBody] CheckSum model)
        {
            // The model is passed to the repository without any check in this controller.
            _examTestRepository.CreateCheckSum(model);
        }

        /// <summary>
        /// Нужно вызвать только при первом создании экзамена.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        [Route("api/exam/test/createexamdurationrecord")]
        public void CreateExamDuration([FromBody] int id)
        {
            // The id from the body is passed straight to the repository; see the summary above for
            // when this must be called.
            _examTestRepository.CreateExamDuration(id);
        }

        /// <summary>
        /// Очистить длительность экзаменов
        /// </summary>
        [HttpPost]
        [Authorize]
        [Route("api/exam/test/clearexamduration")]
        public void ClearExamDuration()
        {
            // Unlike most endpoints here, this one carries an explicit Authorize attribute.
            _examTestRepository.ClearExamDuration();
        }

        /// <summary>
        /// Сохранение значения локального таймера в работу
        /// </summary>
        [Route("api/exam/test/savelocaltimervalue")]
        [HttpPost]
        public void SaveLocalTimerValue([FromBody] LocalTimerValueViewModel value)
        {
            // A missing or unparsable body arrives as null; that is logged and the request still
            // succeeds with no data written.
            if (value != null)
            {
                _examTestRepository.SaveLocalTimerValue(value.ExamWorkId, value.Value);
            }
            else
                LogService.Log.Error("SaveLocalTimerValue: value is null");
        }

        /// <summary>
        /// Получить список карт
        /// </summary>
        [Route("api/exam/test/maplist")]
        [HttpGet]
        public IEnumerable<MapEntity> MapList()
        {
            return _examTestRepository.MapList();
        }

        /// <summary>
        /// Сохранить карту
        /// </summary>
        [Route("api/exam/test/saveMapEntity")]
        [HttpPost]
        public IActionResult SaveMapEntity([FromBody] MapEntity mapEntity)
        {
            // A positive Id means an existing map, which is updated and its id returned; zero or a
            // negative value inserts a new map and returns the id the repository assigns.
            if (mapEntity.Id > 0)
            {
                _examTestRepository.UpdateMapEntity(mapEntity);
                return Ok(mapEntity.Id);
            }
            var mapEntityId = _examTestRepository.SaveMapEntity(mapEntity);
            return Ok(mapEntityId);
        }

        /// <summary>
        /// Получить справочную информацию по картам
        /// </summary>
        [Route("api/exam/test/mapsettings")]
        [HttpGet]
        public MapsSettings GetMapsettings()
        {
            return _examTestRepository.GetMapsettings();
        }

        /// <summary>
        /// Выгрузить список карт
        /// </summary>
        [Route("api/exam/test/exportmaplist")]
        [HttpGet]
        public void ExportMapList()
        {
            // Returns nothing to the caller; whatever the export produces is handled inside the
            // repository.
            _examTestRepository.ExportMapList();
        }
    }
}
