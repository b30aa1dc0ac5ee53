/*
 * Mutable row of AspNetUsers. IdentityUserManager hashes against PasswordHash and reads
 * LockoutEnabled from this object, but reads and writes LockoutEnd and AccessFailedCount in the
 * table directly.
 */
namespace WELSAREX.Web.SelfHosted.Identity;

/// <summary>
/// Учётная запись (таблица AspNetUsers)
/// </summary>
public class User
{
    public string Id { get; set; }
    public string UserName { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string PasswordHash { get; set; }
    public string SecurityStamp { get; set; }
    public string PhoneNumber { get; set; }
    public bool EmailConfirmed { get; set; }
    public string Email { get; set; }
    public bool LockoutEnabled { get; set; }
    public DateTime? LockoutEnd { get; set; }
    public int AccessFailedCount { get; set; }
}
