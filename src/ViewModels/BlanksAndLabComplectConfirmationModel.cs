/*
 * Links an exam work id to two confirmation flags, one for blanks and one for no lab complect.
 */
namespace WELSAREX.Web.SelfHosted.ViewModels
{
    public class BlanksAndLabComplectConfirmationModel
    {
        public int ExamWorkId { get; set; }
        public bool BlanksConfirmed { get; set; }
        public bool NoLabComplectConfirmed { get; set; }
    }
}
