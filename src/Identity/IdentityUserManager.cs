/*
 * Checks station sign-ins against the AspNetUsers, AspNetRoles and AspNetUserRoles tables through
 * one IDatabase, which Startup stores in the static Database and Create wraps at call time. Every
 * method runs its query synchronously and hands back a task that is already complete. Lockout
 * state lives in the table. AccessFailedAsync writes the failure count and lockout end and checks
 * LockoutEnabled in the row. IsLockedOutAsync reads the end back but takes LockoutEnabled from the
 * User object passed in.
 */
using Microsoft.AspNetCore.Identity;
using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Dal.SelfHosted.Repositories.Implementations;

namespace WELSAREX.Web.SelfHosted.Identity;

/// <summary>
/// Учётные записи станции: поиск, проверка пароля, роли и блокировка после неудачных входов
/// </summary>
public class IdentityUserManager
{
    /// <summary>
    /// Число неудачных входов подряд, после которого запись блокируется
    /// </summary>
    public const int MaxFailedAccessAttempts = 5;

    /// <summary>
    /// Length of a lockout, added to the current UTC time when the failure limit is reached.
    /// </summary>
    public static readonly TimeSpan LockoutTimeSpan = TimeSpan.FromMinutes(5);

    /// <summary>
    /// БД станции; задаётся при старте приложения
    /// </summary>
    public static IDatabase Database { get; set; }

    private readonly IDatabase _db;
    private readonly PasswordHasher<User> _hasher = new PasswordHasher<User>();

    private IdentityUserManager(IDatabase db)
    {
        _db = db;
    }

    /// <summary>
    /// Reads the static at each call, so Startup must have assigned it before the first sign-in.
    /// </summary>
    public static IdentityUserManager Create()
    {
        return new IdentityUserManager(Database);
    }

    public Task<User> FindByNameAsync(string userName)
    {
        return Task.FromResult(new UserRepository(_db).GetUser(userName));
    }

    public Task<bool> CheckPasswordAsync(User user, string password)
    {
        // A missing user or a user without a hash counts as a failed check and never reaches the
        // hasher; SuccessRehashNeeded still counts as a match.
        var result = user?.PasswordHash == null
            ? PasswordVerificationResult.Failed
            : _hasher.VerifyHashedPassword(user, user.PasswordHash, password);
        return Task.FromResult(result != PasswordVerificationResult.Failed);
    }

    public Task<IList<string>> GetRolesAsync(User user)
    {
        IList<string> roles = _db.Query<string>(
            "SELECT r.Name FROM AspNetRoles r JOIN AspNetUserRoles ur ON ur.RoleId = r.Id WHERE ur.UserId = @Id", new { user.Id });
        return Task.FromResult(roles);
    }

    public async Task<bool> IsInRoleAsync(User user, string role)
    {
        return (await GetRolesAsync(user)).Contains(role);
    }

    public Task<bool> IsLockedOutAsync(User user)
    {
        var lockoutEnd = _db.QueryFirstOrDefault<DateTime?>("SELECT LockoutEnd FROM AspNetUsers WHERE Id = @Id", new { user.Id });
        // A null LockoutEnd makes the lifted comparison false, so an account that was never locked
        // reads as not locked out.
        return Task.FromResult(user.LockoutEnabled && lockoutEnd > DateTime.UtcNow);
    }

    /// <summary>
    /// Считает неудачный вход; на MaxFailedAccessAttempts-м запись блокируется и счётчик сбрасывается
    /// </summary>
    public Task AccessFailedAsync(User user)
    {
        // Both statements run in one call. The first always adds one; the second fires only once
        // the new count reaches the limit on an enabled account, setting the end and zeroing the
        // count. With a limit of 5, failures one to four only count and the fifth locks the
        // account for five minutes; with LockoutEnabled 0 the count just keeps rising.
        _db.Execute(@"UPDATE AspNetUsers SET AccessFailedCount = AccessFailedCount + 1 WHERE Id = @Id;
            UPDATE AspNetUsers SET LockoutEnd = @lockoutEnd, AccessFailedCount = 0
             WHERE Id = @Id AND LockoutEnabled = 1 AND AccessFailedCount >= @MaxFailedAccessAttempts",
            new { user.Id, lockoutEnd = DateTime.UtcNow.Add(LockoutTimeSpan), MaxFailedAccessAttempts });
        return Task.CompletedTask;
    }
}
