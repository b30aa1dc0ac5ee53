/*
 * Pairs a place id with an exam id as plain integers.
 */
namespace WELSAREX.Web.SelfHosted.ViewModels
{
    public class ExamPlaceViewModel
    {
        public int PlaceId { get; set; }
        public int ExamId { set; get; }
    }
}
