/*
 * Profile model for a user with identity document, education and job details, validated by data
 * annotations with Russian display names. SexLabel and ShortFio derive display text from the
 * stored fields, and GetSexSelectList builds the male/female dropdown whose item values are the
 * bool strings that bind back to Sex.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace WELSAREX.Web.SelfHosted.Models
{
    public class UserInfoModel
    {        
        [Required, Key, HiddenInput(DisplayValue = false)]
        public int Id { get; set; }
        
        [Display(Name = "Имя пользователя")] 
        public string Login { get; set; }

        [Required]
        [Display(Name = "Фамилия")]
        public string Surname { get; set; }

        [Required]
        [Display(Name = "Имя")]
        public string Name { get; set; }

        [Required]
        [Display(Name = "Отчество")]
        public string SecondName { get; set; }

        /// <summary>
        /// Because the type is nullable, Required can reject a missing year; a plain int would
        /// always hold a value.
        /// </summary>
        [Required]
        [Display(Name = "Год рождения")]
        public int? BirthYear { get; set; }
        
        [Required]
        [Display(Name = "Пол")]
        [UIHint("Boolean")]
        public bool Sex { get; set; }

        [Required]
        [Display(Name = "Вид документа")]
        public string DocumentType { get; set; }
        
        [Required]
        [Display(Name = "Серия документа")]
        public string DocumentSeries { get; set; }

        [Required]
        [Display(Name = "Номер документа")]
        public string DocumentNumber { get; set; }

        [Display(Name = "Кем выдан документ")]
        public string DocumentIssuedBy { get; set; }
        
        [DataType(DataType.Date)]
        [Display(Name = "Когда выдан документ")]
        public DateTime? DocumentFrom { get; set; }
        
        [DataType(DataType.Date)]
        [Display(Name = "Срок действия документа")]
        public DateTime? DocumentTill { get; set; }
        
        [Display(Name = "Сведения об образовании")]
        public string Education { get; set; }
        
        [Display(Name = "Название организации")]
        public string OrganizationName { get; set; }

        [Display(Name = "Должность")]
        public string Position { get; set; }

        [Display(Name = "Опыт работы в должности")]
        public int? Experience { get; set; }

        [DataType(DataType.PhoneNumber)]
        [Display(Name = "Телефон")]
        public string PhoneContact { get; set; }

        [DataType(DataType.EmailAddress)]
        [Display(Name = "Электронная почта")]
        public string EmailContact { get; set; }

        [Display(Name = "Почтовый адрес")]
        public string Address { get; set; }

        /// <summary>
        /// false maps to the male label and true to the female label, matching the dropdown values
        /// below.
        /// </summary>
        public string SexLabel
        {
            get { return Sex ? "Женский" : "Мужской"; }
        }

        /// <summary>
        /// Surname followed by initials: Surname "Smith", Name "Anna" and SecondName "Lee" give
        /// "Smith A. L."; an empty part adds nothing, a null Surname yields text starting with a
        /// space because C# concatenation treats null as empty, and all three null return null.
        /// </summary>
        public string ShortFio
        {
            get
            {
                var fio = Surname;
            
                if (!string.IsNullOrEmpty(Name))
                {
                    fio += $" {Name[0]}.";
                }

                if (!string.IsNullOrEmpty(SecondName))
                {
                    fio += $" {SecondName[0]}.";
                }
                return fio;
            }
        }

        /// <summary>
        /// Same dropdown shape as in RegisterSocModel but with full words as the text; the selected
        /// value "True" or "False" from CurrentSexValue.ToString() matches one item's value.
        /// </summary>
        public static SelectList GetSexSelectList(bool CurrentSexValue = false)
        {
            var items = new List<SelectListItem>
            {
                new SelectListItem { Text = "Мужской", Value = bool.FalseString, Selected = !CurrentSexValue},
                new SelectListItem { Text = "Женский", Value = bool.TrueString, Selected = CurrentSexValue}
            };

            return new SelectList(items, "Value", "Text", CurrentSexValue.ToString());
        }
    }
}
