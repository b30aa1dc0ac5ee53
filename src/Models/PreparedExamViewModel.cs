/*
 * Pairs a date and a name, both held as display-ready strings.
 */
namespace WELSAREX.Web.SelfHosted.Models
{
    public class PreparedExamViewModel
    {
        public string Date { get; set; }
        public string Name { get; set; }
    }
}
