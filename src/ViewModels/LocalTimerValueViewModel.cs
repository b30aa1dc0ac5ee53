/*
 * Pairs an exam work id with an integer timer value.
 */
namespace WELSAREX.Web.SelfHosted.ViewModels
{
    public class LocalTimerValueViewModel
    {
        public int ExamWorkId { get; set; }
        public int Value { get; set; }
    }
}
