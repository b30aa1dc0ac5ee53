/*
 * Registration form models validated by data annotations with Russian error messages:
 * RegisterSocModel holds personal data and the chosen parallel, and RegisterModel adds a password.
 * The sex flag is a bool shown as М or Ж, both in SexLabel and in the select list built for the
 * form.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace WELSAREX.Web.SelfHosted.Models
{
    public class RegisterSocModel
    {
        [Required(ErrorMessage = "Поле «{0}» обязательно для заполнения.")]
        [Display(Name = "Логин*")]
        public string UserName { get; set; }

        [DataType(DataType.EmailAddress)]
        [Display(Name = "E-mail")]
        public string Email { get; set; }

        [Required(ErrorMessage = "Поле «{0}» обязательно для заполнения.")]
        [Display(Name = "Фамилия*")]
        [RegularExpression(@"[a-zA-Zа-яА-Я\-\—]*", ErrorMessage = "Поле «{0}» содержит цифры или недопустимые символы")]
        public string Surname { get; set; }

        [Required(ErrorMessage = "Поле «{0}» обязательно для заполнения.")]
        [Display(Name = "Имя*")]
        [RegularExpression(@"[a-zA-Zа-яА-Я\-\—\s]*", ErrorMessage = "Поле «{0}» содержит цифры или недопустимые символы")]
        public string Name { get; set; }

        [Display(Name = "Отчество")]
        [RegularExpression(@"[a-zA-Zа-яА-Я\-\—\s]*", ErrorMessage = "Поле «{0}» содержит цифры или недопустимые символы")]
        public string SecondName { get; set; }

        [Display(Name = "Год рождения")]
        public int? BirthYear { get; set; }

        [Display(Name = "Пол")]
        [UIHint("Boolean")]
        public bool Sex { get; set; }

        [Display(Name = "Школа")]
        public string Organization { get; set; }

        [Required]
        [Display(Name = "Параллель")]
        public int ParallelId { get; set; }

        [Display(Name = "Телефон")]
        [RegularExpression(@"[0-9+\-\(\)]*", ErrorMessage = "Поле «{0}» должно содержать только цифры или символы +-()")]
        public string Phone { get; set; }

        [Display(Name = "Адрес")]
        [UIHint("MultilineText")]
        [StringLength(256, ErrorMessage = "Поле «{0}» должно содержать не более {1} символов.")]
        public string Address { get; set; }
        
        /// <summary>
        /// false, the default, maps to М and true maps to Ж, matching the item texts in
        /// GetSexSelectList.
        /// </summary>
        public string SexLabel
        {
            get { return Sex ? "Ж" : "М"; }
        }
        
        /// <summary>
        /// Fixed read-only values that NotMapped excludes from Entity Framework mapping; having no
        /// setter, they are never bound from the posted form.
        /// </summary>
        [NotMapped]
        public int RegionCode => 77;
        
        [NotMapped]
        public int MsuId => 2;
        
        [NotMapped]
        public int OoId => 3;

        public bool Visible { get; set; }

        public static IEnumerable<SelectListItem> GetSexSelectList(bool CurrentSexValue = false) // мужской = false
        {
            var items = new List<SelectListItem>
            {
                new SelectListItem { Text = "М", Value = bool.FalseString, Selected = !CurrentSexValue},
                new SelectListItem { Text = "Ж", Value = bool.TrueString, Selected = CurrentSexValue}
            };

            // Items carry bool.FalseString or bool.TrueString as values, so
            // CurrentSexValue.ToString() lines up with them as the selected value: true gives
            // "True" and selects Ж.
            return new SelectList(items, "Value", "Text", CurrentSexValue.ToString());
        }
    }

    public class RegisterModel : RegisterSocModel
    {
        [Required]
        [StringLength(100, ErrorMessage = "Поле «{0}» должно содержать не менее {2} символов.", MinimumLength = 6)]
        [DataType(DataType.Password)]
        [Display(Name = "Пароль*")]
        public string Password { get; set; }
    }
}
