/*
 * Sign-in form fields with Russian display names: the user name and password are required, the
 * password is rendered as a password input, RememberMe starts as true, and ClientId marks the kind
 * of signing-in user.
 */
using System.ComponentModel.DataAnnotations;

namespace WELSAREX.Web.SelfHosted.Models
{
    public class LoginModel
    {
        [Required]
        [Display(Name = "Имя пользователя")]
        public string UserName { get; set; }

        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Пароль")]
        public string Password { get; set; }

        [Display(Name = "Запомнить меня")]
        public bool RememberMe { get; set; } = true;
        
        public bool Visible { get; set; }

        /// <summary>
        /// "techspec" when a technical specialist signs in
        /// </summary>
        public string ClientId { get; set; }
    }
}
