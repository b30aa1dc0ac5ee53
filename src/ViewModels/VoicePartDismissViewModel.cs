/*
 * Pairs an exam work id with a flag showing whether the voice part was dismissed.
 */
namespace WELSAREX.Web.SelfHosted.ViewModels
{
    public class VoicePartDismissViewModel
    {
        public int ExamWorkId { get; set; }
        public bool IsVoicePartDismissed { get; set; }
    }
}
