/*
 * Serves the result data of an exam work and the actions taken after an exam, all without
 * authentication. GetResults builds the results view model from many repository queries. It
 * replaces placeholders in task text with the KIM number from the memory cache, computes and saves
 * a checksum when the participant was present, and derives the task counts. The remaining
 * endpoints mostly pass one id or flag to a repository. DownloadResultsAsync writes the extracted
 * result bytes to a path the user picks in an Electron save dialog, then opens that folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ElectronSharp.API;
using ElectronSharp.API.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using WELSAREX.Dal.SelfHosted.Models;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Models.SelfHosted;
using WELSAREX.Web.SelfHosted.Helpers;
using WELSAREX.Web.SelfHosted.Helpers.CacheService;
using WELSAREX.Web.SelfHosted.Mappers;
using WELSAREX.Web.SelfHosted.Services;
using WELSAREX.Web.SelfHosted.ViewModels;

namespace WELSAREX.Web.SelfHosted.Api
{
    [AllowAnonymous]
    [Route("api/examresults")]
    public class ExamResultsController : Controller
    {
        private readonly IExamWorkRepository _examWorkRepository;
        private readonly IExamResultsRepository _examResultsRepository;
        private readonly IExamTestRepository _examTestRepository;
        private readonly ITaskRepository _taskRepository;
        private readonly IMapper<Blank, BlankModel> _blankMapper;
        private readonly IMainTestSettingsRepository _mainTestSettingsDal;
        private readonly IUserRepository _userRepository;
        private readonly IUserInfoRepository _userInfoRepository;
        private readonly IKogeDataExportRepository _kogeDataExportRepository;
        private readonly IMemoryCacheService _memoryCacheService;
        private readonly IResultExtractor _resultExtractor;
        public ExamResultsController(IExamTestRepository examTestRepository, IExamWorkRepository examWorkRepository,
                    IExamResultsRepository examResultsRepository, ITaskRepository taskRepository,
                    IMapper<Blank, BlankModel> blankMapper, IMemoryCacheService memoryCacheService, IUserRepository userRepository,
                    IUserInfoRepository userInfoRepository, IMainTestSettingsRepository mainTestSettingsRepository,
                    IKogeDataExportRepository kogeDataExportRepository, IResultExtractor resultExtractor)
        {
            _examWorkRepository = examWorkRepository;
            _examResultsRepository = examResultsRepository;
            _examTestRepository = examTestRepository;
            _taskRepository = taskRepository;
            _blankMapper = blankMapper;
            _userRepository = userRepository;
            _mainTestSettingsDal = mainTestSettingsRepository;
            _userInfoRepository = userInfoRepository;
            _kogeDataExportRepository = kogeDataExportRepository;
            _memoryCacheService = memoryCacheService;
            _resultExtractor = resultExtractor;
        }

        [Route("{id:int}")]
        [HttpGet]
        public ExamResultsViewModel GetResults(int id)
        {
            try
            {
                // UserId is fixed at 1. CheckSum and WasParticipantPresent start as null and false
                // and are filled in below only when the participant was present.
                var model = new ExamResultsViewModel
                {
                    Info = _examResultsRepository.GetInfo(id),
                    CountByStatus = _examResultsRepository.GetExecutionPercentageForChart(id),
                    KnowLevel = _examResultsRepository.GetKnowLevel(id),
                    MarkInfo = _examResultsRepository.GetMarkInfo(id),
                    Characteristics = _examResultsRepository.GetCharacteristics(id),
                    Tasks = _taskRepository.GetExamResults(id),
                    Blanks = _examWorkRepository.GetBlanks(id).Select(_blankMapper.Map),
                    UserId = 1,
                    TimeTill = _examWorkRepository.GetTimeTill(id),
                    RemainigTime = _examWorkRepository.GetRemainingTime(id),
                    ComplectName = _examWorkRepository.GetComplectName(id),
                    BlankNumbers = _examTestRepository.GetExamWorkBlanks(id),
                    BlanksConfirmation = _examWorkRepository.GetBlanksConfirmed(id),
                    NoLabComplectConfirmation = _examWorkRepository.GetNoLabComplectConfirmed(id),
                    UsesKeyboard = _examWorkRepository.GetUsesKeyboard(id),
                    CheckSum = null,
                    WasParticipantPresent = false,
                    TotalFilesTasksCount = _examResultsRepository.GetFileTasksCount(id),
                };

                // The KIM number comes from the memory cache. For example, KIM "123456" and
                // NumberInGroup 3 turn the file-name placeholder into "123456_3".
                string kimNumber = _memoryCacheService.GetKimNumber();
                //Заменяем плейсхолдеры на фактические значения, если они есть в тексте задания
                if (model.Tasks.Any())
                {
                    foreach(var task in model.Tasks)
                    {
                        task.QuestionText = task.QuestionText.Replace("[номер_КИМ]", kimNumber);
                        task.QuestionText = task.QuestionText.Replace("[наименование_файла]", kimNumber + "_" + task.NumberInGroup);
                    }
                }

                bool wasParticipantPresent = _examResultsRepository.WasParticipantPresent(id);
                if (wasParticipantPresent)
                {
                    // The checksum is recomputed and saved again on every call while the
                    // participant counts as present.
                    string checkSum = CheckSumCalculator.GenerateCheckSum(_examResultsRepository.GetDataForCheckSum(id));
                    _examResultsRepository.SaveCheckSum(id, checkSum);
                    model.CheckSum = checkSum;
                    model.WasParticipantPresent = wasParticipantPresent;
                }
                    

                // model.Info must not be null here; if it is, the exception is logged and rethrown
                // by the catch below.
                var examName = _userInfoRepository.GetPreparedExamName(model.Info.PreparedExamId);
                model.Info.ExamName = examName.Name;
                // Date takes the whole object's ToString() value, not a separate date field.
                model.Info.Date = examName.ToString();
                model.Info.ParticipantFio = _userInfoRepository.GetCurrentUserFullNameByPreparedExamId(model.Info.PreparedExamId);

                // Wrong and Partly are forced to zero, so the chart shows only answered (HasAnswer
                // 1) and unanswered (HasAnswer 0). Tasks with any other HasAnswer value are
                // counted in neither.
                model.CountByStatus.Wrong = 0;
                model.CountByStatus.Partly = 0;

                model.CountByStatus.Success = model.Tasks.Count(x => x.HasAnswer == 1);
                model.CountByStatus.NoAnswer = model.Tasks.Count(x => x.HasAnswer == 0);

                // A next part exists when the tasks mix voice and non-voice items, which gives
                // more than one distinct IsVoice value, and the first part is not marked finished.
                model.HasNextExamPart = model.Tasks.Select(x => x.IsVoice).Distinct().Count() > 1 && !model.Info.FirstPartFinished;
                // This must be set before SetTotalTasksCount, which adds it to the total.
                model.TotalVoiceTasksCount = _examResultsRepository.GetVoiceTasksCount(id);

                SetTotalTasksCount(model);


                return model;
            }
            catch (Exception ex)
            {
                LogService.Log.Error(ex);
                throw;
            }
        }

        private void SetTotalTasksCount(ExamResultsViewModel model)
        {
            //Исключаем задания из групп, группу будем считать за одно задание
            //Соответственно, считаем количество других заданий, и вычисляем количество заданий в группах
            var tasksNotInGroup = model.Tasks.Where(x=>x.IsVoice!=1).ToList();
            // tasksNotInGroup holds every non-voice task; this list keeps only those among them
            // that belong to a group.
            var tasksInGroup = tasksNotInGroup.Where(x => x.TaskGroupId != null).ToList();
            var groupsIds = tasksInGroup.Select(x => x.TaskGroupId).Distinct().ToList();
            // Each group counts as one task, and voice tasks are added from the repository count.
            // For example, 10 non-voice tasks, of which 4 sit in 2 groups, plus 3 voice tasks give
            // 10 - 4 + 2 + 3 = 11.
            model.TotalTasksCount = tasksNotInGroup.Count - tasksInGroup.Count + groupsIds.Count + model.TotalVoiceTasksCount;
        }

        [Route("preprof/{id:int}")]
        [HttpGet]
        public object GetResultsPreprof(int id)
        {
            var info = _examResultsRepository.GetInfo(id);

            var userName = "selvotor";
            // The user is always looked up by the fixed name "selvotor", and its Id is returned in
            // the response.
            var user = _userRepository.GetUser(userName);
            
            return new
            {
                Info = info,
                MainTestSettings = _mainTestSettingsDal.GetBySubjectTestId(info?.SubjectTestId ?? 0),
                CountByStatus = _examResultsRepository.GetExecutionPercentageForChart(id),
                KnowLevel = _examResultsRepository.GetKnowLevel(id),
                MarkInfo = _examResultsRepository.GetMarkInfo(id),
                Characteristics = _examResultsRepository.GetCharacteristics(id),
                Tasks = _taskRepository.GetExamPreprofResults(id),
                Blanks = _examWorkRepository.GetBlanks(id).Select(_blankMapper.Map),
                user.Id
            };
        }

        [Route("enableChangePublish/{id:int}")]
        [HttpGet]
        public bool EnableChangePublish(int id)
        {
            return _examResultsRepository.EnableChangePublish(id);
        }

        [Route("saveremovefromexambadcause")]
        [HttpPost]
        public void SaveRemoveFromExamBadCause([FromBody]int examWorkId)
        {
            // Marks removal from the exam with a bad cause; the next endpoint records the
            // good-cause variant.
            _examResultsRepository.SaveRemoveFromExamBadCause(examWorkId);
        }

        [Route("saveremovefromexamgoodcause")]
        [HttpPost]
        public void SaveRemoveFromExamGoodCause([FromBody]int examWorkId)
        {
            _examResultsRepository.SaveRemoveFromExamGoodCause(examWorkId);
        }

        [Route("SaveFirstPartFinished")]
        [HttpPost]
        public void SaveFirstPartFinished([FromBody]int preparedExamId)
        {
            // Unlike its neighbours, this endpoint takes a prepared exam id, not an exam work id.
            _examResultsRepository.SaveFirstPartFinished(preparedExamId);
        }

        [Route("getexamanswers/{id:int}")]
        [HttpGet]
        public ExamAnswers GetExamAnswers(int id)
        {
            return _kogeDataExportRepository.GetExamAnswers(id);
        }

        [Route("getexamresultexportfilename/{id:int}")]
        [HttpGet]
        public ExamResultExportFileName GetExamResultExportFileName(int id)
        {
            return _examResultsRepository.GetExamResultExportFileName(id);
        }

        [HttpGet]
        [Route("downloadresults/{id:int}")]
        public async Task<IActionResult> DownloadResultsAsync(int id)
        {
            try
            {
                var info = _examResultsRepository.GetExamResultExportFileNameInfo(id);
                // The result bytes are produced before the dialog opens, so they are built even
                // when the user cancels.
                var bytes = _resultExtractor.GetResultData(id);
                // Codes are zero-padded. For example, PpeCode 12, SubjectCode 7, auditorium 0101,
                // row 2 and column 3 give "0012_yyyy_MM_dd_07_0101_2_3.dat".
                var fileName = $"{info.PpeCode:0000}_{info.ExamDate:yyyy_MM_dd}_{info.SubjectCode:00}_{info.AuditoriumCode}_{info.PlaceRowNum}_{info.PlaceColNum}.dat";
                // The most recently created Electron window is used as the dialog's parent.
                var mainWin = Electron.WindowManager.BrowserWindows.Last();
                var header = "Сохранить файл";

                // The dialog task is started here and awaited only after the window helper call
                // below.
                var path = Electron.Dialog.ShowSaveDialogAsync(mainWin, new SaveDialogOptions
                {
                    Title = header,
                    DefaultPath = fileName,
                    ButtonLabel = "Сохранить",
                    Properties = new[] { SaveDialogProperty.showOverwriteConfirmation }
                });

                //обращение к хелперу обсолета при каждом вызове, т.к. окно открывается не через его компоненты и может упасть
                ResourceHelper.UseWindowHelper(header);

                var filePath = await path;
                // An empty path means the dialog was cancelled; nothing is written and the
                // response is still Ok.
                if (string.IsNullOrEmpty(filePath))
                {
                    return Ok();
                }
                var directory = Path.GetDirectoryName(filePath);
                // WriteAllBytes replaces any existing file; the dialog asks for overwrite
                // confirmation first.
                System.IO.File.WriteAllBytes(filePath, bytes);
                LogService.Log.Info($"Экспорт результатов: {fileName}");

                //открытие папки
                await Electron.Shell.OpenPathAsync(directory);
                return Ok();
            }
            catch (Exception ex)
            {
                // Errors are logged with this method's name and rethrown.
                LogService.Log.Error($"DownloadResults: {ex}");
                throw;
            }
        }

        [Route("removevoiceanswersactiveexam")]
        [HttpPost]
        public void RemoveVoiceAnswersActiveExam([FromBody]int examWorkId)
        {
            _examResultsRepository.RemoveVoiceAnswersActiveExam(examWorkId);
        }

        [Route("setFirstPartToBeNotPassed")]
        [HttpPost]
        public void SetFirstPartToBeNotPassed([FromBody]int examWorkId)
        {
            _examResultsRepository.SetFirstPartToBeNotPassed(examWorkId);
        }

        [Route("confirmblanksandlabcomplect")]
        [HttpPost]
        public void ConfirmBlanksAndLabComplect([FromBody] BlanksAndLabComplectConfirmationModel model)
        {
            // Both confirmation flags are stored in one repository call for the given exam work.
            _examResultsRepository.ConfirmBlanksAndLabComplect(model.ExamWorkId, model.BlanksConfirmed, model.NoLabComplectConfirmed);
        }

        [Route("setisvoicepartdismissed")]
        [HttpPut]
        public void SetIsVoicePartDismissed([FromBody] VoicePartDismissViewModel model)
        {
            // The flag is stored as given, so the same call can set it or clear it.
            _examResultsRepository.SetIsVoicePartDismissed(model.ExamWorkId, model.IsVoicePartDismissed);
        }


    }
}
