namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Новое посадочное место участника подготовленного экзамена
/// </summary>
public class ParticipantExamPlaceInPreparedExam
{
    public int preparedExamId { get; set; }
    public int participantExamPlaceId { get; set; }
}
