/*
 * Reads sign-in accounts from AspNetUsers through the injected IDatabase to implement
 * IUserRepository.
 */
using WELSAREX.Dal.SelfHosted.Configuration;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Web.SelfHosted.Identity;

namespace WELSAREX.Dal.SelfHosted.Repositories.Implementations;

public class UserRepository : IUserRepository
{
    private readonly IDatabase _db;

    public UserRepository(IDatabase db)
    {
        _db = db;
    }

    public User GetUser(string userName)
    {
        // Returns null when no account has exactly this user name.
        return _db.QueryFirstOrDefault<User>("SELECT * FROM AspNetUsers WHERE UserName = @userName", new { userName });
    }

    /// <summary>
    /// Участник активен, пока у него есть незавершённая работа
    /// </summary>
    public bool IsActive(string userId)
    {
        // Joins the account to its exam works by login and counts those with Status below 10, so
        // any such work gives true and none gives false.
        return _db.QueryFirstOrDefault<long>(@"
            SELECT count(*) FROM AspNetUsers a JOIN ExamWorks w ON w.Login = a.UserName WHERE a.Id = @userId AND w.Status < 10",
            new { userId }) > 0;
    }
}
