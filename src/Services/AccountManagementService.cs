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
            if (user == null || !userManager.CheckPasswordAsync(user, password).Result)
                return;

            AuthenticateByLogin(user, context);
        }

        private void AuthenticateByLogin(WELSAREX.Web.SelfHosted.Identity.User user, HttpContext context)
        {
            WebContext.Clear(context.Session);

            var claims = new List<Claim>
            {
                new Claim(
                    "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier",
                    user.Id.ToString()
                ),
                new Claim(
                    "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name",
                    user.UserName
                ),
                new Claim(
                    "http://schemas.microsoft.com/ws/2008/06/identity/claims/role",
                    "selvotor"
                )
            };

            var id = new ClaimsIdentity(
                claims,
                "ApplicationCookie",
                "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name",
                "http://schemas.microsoft.com/ws/2008/06/identity/claims/role"
            );

            context.SignInAsync(
                CookieAuthenticationDefaults.AuthenticationScheme,
                new ClaimsPrincipal(id)
            ).Wait();
        }
    }
}
