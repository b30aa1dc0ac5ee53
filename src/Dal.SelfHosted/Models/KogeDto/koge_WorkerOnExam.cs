/*
 * Row of koge_WorkerOnExam tying a station worker and position to a prepared exam; the auditorium
 * and the worker password may be null.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Работник на подготовленном экзамене
/// </summary>
public class koge_WorkerOnExam
{
    public int Id { get; set; }
    public int? WorkerPasswordID { get; set; }
    public int? AuditoriumID { get; set; }
    public int PPEExamsID { get; set; }
    public int StationWorkerID { get; set; }
    public int SWorkerPositionID { get; set; }
}
