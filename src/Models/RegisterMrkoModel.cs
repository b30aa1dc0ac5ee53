/*
 * Registration input of four identifiers held as strings with Russian labels; the school type and
 * parallel number are also text although their labels call them numbers. The result model returns
 * a URL, a numeric result code and two texts.
 */
using System.ComponentModel.DataAnnotations;

namespace WELSAREX.Web.SelfHosted.Models
{
    public class RegisterMrkoModel
    {
        [Display(Name = "GUID ученика")]
        public string ParticipantUid { get; set; }
        
        [Display(Name = "GUID школы")]
        public string SchoolUid { get; set; }
        
        [Display(Name = "Признак школа является СПО (колледжи, техникумы и т.п.) число")]
        public string SchoolType { get; set; }
        
        [Display(Name = "Номер параллели (число)")]
        public string Parallel { get; set; }
    }

    public class RegisterMrkoResultModel
    {
        public string Url { get; set; }
        public int ResultCode { get; set; }
        public string ResultText { get; set; }
        public string ClearText { get; set; }
    }
}
