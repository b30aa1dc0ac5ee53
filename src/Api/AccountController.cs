/*
 * Handles cookie sign-in and sign-out for the web app and answers exam-state queries used for
 * routing and session checks. Login checks the user through IdentityUserManager and applies
 * lockout counting. It then applies either the techspec role check or the email-confirmation rule,
 * and rejects participants whose account is already active. Only then does it call
 * AuthenticateByLogin, which clears WebContext session data and issues the cookie. GetActiveUrl
 * and IsSessionClearNeeded read the active prepared exam and its exam work from
 * IUserInfoRepository; IsSessionClearNeeded also reads the cached user info from
 * IMemoryCacheService.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Models.SelfHosted.Dto;
using WELSAREX.Web.SelfHosted.Helpers;
using System.Threading.Tasks;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using WELSAREX.Web.SelfHosted.Identity;
using WELSAREX.Web.SelfHosted.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using WELSAREX.Web.SelfHosted.Helpers.CacheService;
using WELSAREX.Web.SelfHosted.Models;

namespace WELSAREX.Web.SelfHosted.Api
{
    public class AccountController : Controller
    {
        
        private IUserInfoRepository _userInfoRepository;
        private IUserRepository _userRepository;
        private readonly IMemoryCacheService _memoryCacheService;

        public AccountController(IMemoryCacheService memoryCacheService, IUserInfoRepository userInfoRepository, IUserRepository userRepository)
        {
            _userInfoRepository = userInfoRepository;
            _memoryCacheService = memoryCacheService;
            _userRepository = userRepository;
        }

        [AllowAnonymous]
        [Route("api/Account/ExternalLogin", Name = "ExternalLogin")]
        public IActionResult GetExternalLogin(string code, string provider, string error = null)
        {
            if (error != null)
            {
                // The provider's error text is escaped before being echoed back in the response
                // body.
                return BadRequest(Uri.EscapeDataString(error));
            }
            //Пока нам не нужна  возможность авторизации через соцсети, так что оставлю пустоту
            string msg = "Вход через внешние сервисы не поддерживается.";
            // Every call without an error also ends here, so this endpoint never signs anyone in.
            return BadRequest(msg);
        }

        [HttpPost]
        [Route("api/Account/LogoutParticipant")]
        public async Task LogoutParticipant()
        {            
            // Session data is cleared before the cookie is removed, so nothing stored through
            // WebContext survives the sign-out.
            WebContext.Clear(HttpContext.Session);
            await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);  
        }

        /// <summary>
        /// Выход после проверки пароля текущего пользователя
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("api/Account/LogoutByLogin")]
        public async Task<bool> LogoutByAppLogin(string password)
        {
            var manager = IdentityUserManager.Create();

            var currentUserName = HttpContext.User.Identity.Name;
            // Identity.Name comes from the Name claim written by AuthenticateByLogin, which is the
            // user name.
            var user = await manager.FindByNameAsync(currentUserName);
            // The password is lowercased the same way Login does it, so both paths check the same
            // form of the input.
            var userCheck = await manager.CheckPasswordAsync(user, password.ToLower());
            if (!userCheck)
            {
                // On a wrong password the method returns false and the user stays signed in.
                return false;               
            }
            
            await LogoutParticipant();
            return true;
        }



        [HttpPost]
        [AllowAnonymous]
        [Route("api/Account/login")]
        public async Task<IActionResult> Login(
            LoginModel loginModel
            )
        {
            var manager = IdentityUserManager.Create();
            // The user lookup and the later lockout, password and role checks are read
            // synchronously through .Result.
            var user = manager.FindByNameAsync(loginModel.UserName).Result;
            var errors = new Dictionary<string, string>();
            // Dictionary.Add throws on a duplicate key, so addError may run only once per request;
            // every call below is followed directly by a return.
            Action<string, string> addError = (string error, string errorDescription) =>
            {
                errors.Add("error", error);
                errors.Add("error_description", errorDescription);
            };


            // An unknown user gets the same message as a wrong password.
            if (user == null)
            {
                addError("invalid_grant", "The username or password is incorrect.");
                return BadRequest(errors);
            }

            // Lockout is checked before the password, so a locked-out user is rejected without the
            // failed-access count rising.
            if (manager.IsLockedOutAsync(user).Result)
            {
                addError("invalid_grant", "User is lockedout.");
                return BadRequest(errors);
            }

            if (!manager.CheckPasswordAsync(user, loginModel.Password.ToLower()).Result)
            {
                // The failure is recorded first and lockout is checked right after, so the attempt
                // that triggers lockout already reports it.
                await manager.AccessFailedAsync(user);
                if (manager.IsLockedOutAsync(user).Result)
                {
                    addError("invalid_grant", "User is lockedout.");
                    return BadRequest(errors);
                }
              
                addError("invalid_grant", "The username or password is incorrect.");
                return BadRequest(errors);
            }

            //емаил не нужен для аутентификации если входит специалист. 
            if (loginModel.ClientId == "techspec")
            {
                //Проверяем, специалист ли это.
                if (!manager.IsInRoleAsync(user, "techspec").Result)
                {
                    // A techspec login by a user outside that role gets the generic credentials
                    // message.
                    addError("invalid_grant", "The username or password is incorrect.");
                    return BadRequest(errors);
                }

                // хак для дальнейшего испрользования аккаунта в качестве технического с последующим выводом аккаунта УЧ из подготовленных экзаменов
                // в этом случае совсем корректнее было бы назвать аккаунт УЧ 'Specialistlogin'...
                var specialistCheckResult = _userInfoRepository.VerifyAuthSpecialistUser(loginModel.UserName);
                // A non-null Code means the repository rejected the specialist; Code and Name
                // become the error and its description.
                if (specialistCheckResult.Code != null)
                {
                    addError(specialistCheckResult.Code, specialistCheckResult.Name);
                    return BadRequest(errors);
                }
            }
            else if (!user.EmailConfirmed)
            {
                // Only non-techspec logins require a confirmed email.
                addError("email_not_confirmed", "User email not confirmed.");
                return BadRequest(errors);
            }

            if (manager.IsInRoleAsync(user, "participants").Result)
            {
                // Participants are refused if the repository reports their id as active. For
                // example, a second login by a participant already marked active returns the error
                // below.
                var isActive = _userRepository.IsActive(user.Id.ToString());
                if (isActive)
                {
                    // This error has no description, so error_description is null in the response.
                    addError("User already logged in", null);
                    return BadRequest(errors);
                }
            }

            await AuthenticateByLogin(user);
            // Reached only after every check passed and the cookie was issued.
            return new ChallengeResult(CookieAuthenticationDefaults.AuthenticationScheme);
        }

        [HttpGet]
        [Route("api/Account/GetActiveUrl")]
        public String GetActiveUrl()
        {
            // Runs before the status is read, so GetActivePrepredExamStatus sees whatever this
            // call changes.
            _userInfoRepository.FixCurrentExamStatusID_Geo20211127();

            var examStatus = _userInfoRepository.GetActivePrepredExamStatus();
            if (examStatus != null)
            {
                var preparedExamId = _userInfoRepository.GetActivePreparedExamId();
                // For status 2 to 5 the prepared exam id is appended. For example, status 4 with
                // prepared exam 15 gives "/ParticipantLogin/examrecordkimnumber/15".
                if (examStatus > 1 && examStatus <= 5)
                {
                    var statusUrlMapper = new Dictionary<int, string>()
                    {
                        { 1, "/ExamSetUp/main" },
                        { 2, "/ParticipantLogin/informationinput/" },
                        { 3, "/ParticipantLogin/informationinput/" },
                        { 4, "/ParticipantLogin/examrecordkimnumber/" },
                        { 5, "/ParticipantLogin/instruction/" },

                    };

                    return statusUrlMapper[examStatus.Value] + preparedExamId.ToString();
                }
                else if(examStatus >= 6 && examStatus <= 9)
                {
                    var statusUrlMapper = new Dictionary<int, string>()
                    {
                        { 6, "/exam/test/work/" },
                        { 7, "/examresults/" },
                        { 8, "/examresults/export/" }, //result saved
                        { 9, "/examresults/export/" }  //last (has prev status name in db)
                    };

                    // For status 6 to 9 the exam work id is appended instead. For example, status
                    // 7 with exam work 42 gives "/examresults/42".
                    int examWorkId = _userInfoRepository.GetExamWorkIdByPreparedExamId(preparedExamId);
                    return statusUrlMapper[examStatus.Value] + examWorkId.ToString();
                }
                else if(examStatus == 20)
                {
                    //voice-check error
                    var statusUrlMapper = new Dictionary<int, string>() { { 20, "exam/test/subject/{0}/instruction" } };

                    // For example, exam work 42 formats to "exam/test/subject/42/instruction".
                    int examWorkId = _userInfoRepository.GetExamWorkIdByPreparedExamId(preparedExamId);
                    return string.Format(statusUrlMapper[examStatus.Value], examWorkId);
                }
            }

            // This is returned when the status is null, 1 or below, 10 to 19, or above 20.
            return "/ExamSetUp/main";
        }

        /// <summary>
        /// ДЛЯ E-1 и АРМ API: Возвращает bool, если очистка сессии не требуется, то false
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/Account/IsSessionClearNeeded")]
        public IActionResult IsSessionClearNeeded()
        {
            try
            {
                var preparedExamId = _userInfoRepository.GetActivePreparedExamId();
                int examWorkId = _userInfoRepository.GetExamWorkIdByPreparedExamId(preparedExamId);
                // A positive exam work id means an exam work exists for the active prepared exam;
                // otherwise the answer is false.
                if (examWorkId > 0)
                {
                    var currentUserInfo = _memoryCacheService.GetUserInfo();
                    if (currentUserInfo != null)
                    {
                        if (currentUserInfo.ParallelId != null)
                        {
                            if (currentUserInfo.ParticipantId != null)
                            {
                                // The repository is asked only when the cached user info has both
                                // a ParallelId and a ParticipantId; if either is missing, the
                                // method falls through to false.
                                var res = _userInfoRepository.IsSessionClearNeeded((int)currentUserInfo.ParticipantId, examWorkId, (Guid)currentUserInfo.ParallelId);
                                return Ok(res);
                            }
                        }
                    }
                }

                return Ok(false);
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, so the caller still receives the failure.
                LogService.Log.Error(ex);
                throw;
            }

        }

        /// <summary>
        /// ДЛЯ E-1 и АРМ API: Возвращает id текущего участника и текущего ПЭ
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/Account/GetActivePreparedExamId")]
        public IActionResult GetActivePreparedExamId()
        {
            var preparedExamId = _userInfoRepository.GetActivePreparedExamId();

            return Ok(preparedExamId);
        }

        /// <summary>
        /// ДЛЯ E-1 и АРМ API: Возвращает ExamWorkId для подготовленного экзамена
        /// </summary>
        /// <returns></returns>
        [Route("api/Account/GetExamWorkIdByPreparedExamId/{preparedExamId:int}")]
        [HttpGet]
        public int GetExamWorkIdByPreparedExamId(int preparedExamId)
        {
            var examWorkId = _userInfoRepository.GetExamWorkIdByPreparedExamId(preparedExamId);

            return examWorkId;
        }

        /// <summary>
        /// ДЛЯ E-1 API: Очищает сессию на вебе
        /// </summary>
        /// <returns></returns>
        [Route("api/Account/ClearCurrentSession")]
        [HttpPut]
        public IActionResult ClearCurrentSession()
        {
            // Only the session data is cleared here; the auth cookie is left in place, unlike
            // LogoutParticipant.
            WebContext.Clear(HttpContext.Session);
            return Ok();
        }

        private async Task AuthenticateByLogin(Identity.User user)
        {
            // Session data from any earlier user is cleared before the new principal is issued.
            WebContext.Clear(HttpContext.Session);
            var claims = new List<Claim>
            {
                new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()),
                new Claim(ClaimTypes.Name, user.UserName),
                new Claim(ClaimTypes.Role, "selvotor")
            };

            // Both the name and the role claim type are ClaimTypes.Name, so Identity.Name and
            // IsInRole both read the Name claim.
            ClaimsIdentity claimsIdentity = new ClaimsIdentity(claims, "ApplicationCookie", ClaimTypes.Name, ClaimTypes.Name);
            await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(claimsIdentity));
        }
    }
}
