/*
 * Removes every value from the given user session by delegating to ISession.Clear.
 */
using Microsoft.AspNetCore.Http;

namespace WELSAREX.Web.SelfHosted
{
    // Данные сеанса пользователя
    public static class WebContext
    {
        public static void Clear(ISession session) => session.Clear();
    }
}
