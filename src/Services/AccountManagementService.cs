/*
 * Checks a username and password against the identity store and, if they match, signs that user in
 * with an authentication cookie. The public method validates the credentials, and the private one
 * builds the claims principal and issues the cookie.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using WELSAREX.Web.SelfHosted.Identity;

namespace WELSAREX.Web.SelfHosted.Services
{
    public class AccountManagementService
    {
        public void AuthenticateDefaultSystemUser(string username, string password, HttpContext context)
        {
            IdentityUserManager userManager = IdentityUserManager.Create();
            Identity.User user = userManager.FindByNameAsync(username).Result;
            // An unknown user or a wrong password returns silently, so the caller gets no error
            // and no cookie is issued.
            if (user == null || !userManager.CheckPasswordAsync(user, password).Result)
                return;

            AuthenticateByLogin(user, context);
        }

        private void AuthenticateByLogin(Identity.User user, HttpContext context)
        {
            WebContext.Clear(context.Session);

            // Every user signed in here gets the same fixed role claim, whatever roles the stored
            // user has.
            var claims = new List<Claim>
            {
                new Claim(
                    ClaimTypes.NameIdentifier,
                    user.Id.ToString()
                ),
                new Claim(
                    ClaimTypes.Name,
                    user.UserName
                ),
                new Claim(
                    ClaimTypes.Role,
                    "selvotor"
                )
            };

            // Passing Name and Role as the name and role claim types makes Identity.Name return
            // the user name and makes IsInRole check the role claim above.
            var id = new ClaimsIdentity(
                claims,
                "ApplicationCookie",
                ClaimTypes.Name,
                ClaimTypes.Role
            );

            // The scheme is "Cookies", the same scheme that AddAppAuthAndSession registers. Wait
            // blocks until the sign-in has written the cookie to the response.
            context.SignInAsync(
                CookieAuthenticationDefaults.AuthenticationScheme,
                new ClaimsPrincipal(id)
            ).Wait();
        }
    }
}
