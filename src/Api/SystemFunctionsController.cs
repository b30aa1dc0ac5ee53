/*
 * Exposes the system endpoints used during an exam session: writing log entries, checking
 * activation codes, and advancing a prepared exam or its voice-part answers in status or time.
 * Each action forwards to ISystemFunctionRepository or the static LogService. The user-info
 * repository is used only to find the active prepared exam when no id is supplied. Every write
 * action except the two log endpoints logs its parameters first; on failure it writes the
 * exception to the console and to NLog, then rethrows, so the client still receives an error
 * status.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Models.SelfHosted;
using WELSAREX.Web.SelfHosted.Services;
using NLog;
using System;

namespace WELSAREX.Web.SelfHosted.Api
{
    /// <summary>
    /// Declares JSON as the response type, which also covers the plain bool results of the
    /// validation actions.
    /// </summary>
    [Produces("application/json")]
    [Route("api/systemfunctions")]
    public class SystemFunctionsController : Controller
    {
        private ISystemFunctionRepository _systemFunctionRepository;
        private readonly IUserInfoRepository _userInfoRepository;
        private NLog.Logger logger = LogManager.GetCurrentClassLogger();

        public SystemFunctionsController(IUserInfoRepository userInfoRepository, ISystemFunctionRepository systemFunctionRepository)
        {
            _systemFunctionRepository = systemFunctionRepository;
            _userInfoRepository = userInfoRepository;
        }

        [Route("log")]
        [HttpPost]
        public IActionResult Log([FromBody]Log value)
        {
            // UserId is nullable but read through .Value, so the body must carry it or the call
            // throws before anything is written.
            _systemFunctionRepository.LogMessage(value.Message, value.UserId.Value);

            return Ok();
        }

        [Route("log-message")]
        [HttpPost]
        public IActionResult LogMessage([FromBody] LogMessage message)
        {
            // Goes through the static LogService rather than the repository used by the log
            // endpoint above.
            LogService.LogMessage(message);

            return Ok();
        }

        [Route("validateactivationcode")]
        [HttpGet]
        public bool ValidateActivationCode(string code, int preparedExamId)
        {
            // An absent preparedExamId binds as 0, which is treated as "not given" and replaced by
            // the active prepared exam. ValidateParticipantCodeValid below has no such fallback
            // and passes 0 through unchanged.
            if(preparedExamId == 0)
            {
                preparedExamId = _userInfoRepository.GetActivePreparedExamId();
            }

            var isValid = _systemFunctionRepository.IsActivationCodeValid(code, preparedExamId);

            return isValid;
        }

        [Route("validateparticipantactivationcode")]
        [HttpGet]
        public bool ValidateParticipantCodeValid(string code, int preparedExamId)
        {
            return _systemFunctionRepository.IsActivationParticipantCodeValid(code, preparedExamId);
        }

        [Route("updatepreparedexamstatus")]
        [HttpPost]
        public IActionResult UpdatePreparedExamStatus([FromBody]PreparedExamStatus value)
        {

            try
            {
                // Logs the id and target status before the update so a failure can be traced to
                // the request that caused it.
                logger.Info($"updatepreparedexamstatus - params: {value.PreparedExamId} {value.Status}");
                _systemFunctionRepository.UpdatePreparedExamStatus(value.PreparedExamId, value.Status);
            }
            catch (Exception exc)
            {
                Console.WriteLine("Failed to update prepared exam status. Message: " + exc.Message + " on " + exc.StackTrace);
                logger.Error(exc, "UpdatePreparedExamStatusIssue");
                // A bare throw keeps the original stack trace, and ASP.NET Core then answers with
                // an error status instead of the Ok below.
                throw;
            }

            return Ok();
        }

        [Route("update-voice-part-answers-status")]
        [HttpPost]
        public IActionResult UpdateVoicePartAnswersStatus([FromQuery]int examWorkId)
        {

            // Same log, console and rethrow pattern as UpdatePreparedExamStatus; examWorkId is
            // read from the query string, not the body.
            try
            {
                logger.Info($"update-voice-answers-status - params: {examWorkId}");
                _systemFunctionRepository.UpdateVoicePartAnswersStatus(examWorkId);
            }
            catch (Exception exc)
            {
                Console.WriteLine("Failed to update voice part answers status. Message: " + exc.Message + " on " + exc.StackTrace);
                logger.Error(exc, "UpdateVoicePartAnswersStatusIssue");
                throw;
            }

            return Ok();
        }

        [Route("add-work-time-for-audio")]
        [HttpPost]
        public IActionResult AddWorkTimeForAudio([FromQuery]int examWorkId)
        {

            // Same pattern again. Ok is reached only when the repository call completes without
            // throwing.
            try
            {
                logger.Info($"add-work-time-for-audi - params: {examWorkId}");
                _systemFunctionRepository.AddWorkTimeForAudio(examWorkId);
            }
            catch (Exception exc)
            {
                Console.WriteLine("Failed toadd-work-time-for-audi. Message: " + exc.Message + " on " + exc.StackTrace);
                logger.Error(exc, "add-work-time-for-audio-issue");
                throw;
            }

            return Ok();
        }
    }
}
