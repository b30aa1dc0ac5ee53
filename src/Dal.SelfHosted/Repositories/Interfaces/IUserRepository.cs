/*
 * Declares account lookup by user name and the activity check by user Id.
 */
using WELSAREX.Web.SelfHosted.Identity;

namespace WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

/// <summary>
/// Учётные записи
/// </summary>
public interface IUserRepository
{
    User GetUser(string userName);
    bool IsActive(string userId);
}
