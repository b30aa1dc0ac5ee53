/*
 * Parallel record edited in forms: a required key Id kept in a hidden input, plus a required Code
 * and Name shown with Russian labels.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;

namespace WELSAREX.Web.SelfHosted.Models
{
    public class ParallelModel
    {
        [Required, Key, HiddenInput(DisplayValue = false)]
        public int Id { get; set; }
        
        [Required]
        [Display(Name = "Код")]
        public int Code { get; set; }

        [Required]
        [Display(Name = "Название")]
        public string Name { get; set; }
    }
}
