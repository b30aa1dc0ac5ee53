/*
 * Row of pl_ParticipantTests; SaveAnswers matches KimNumber against the registration code.
 */
namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Тестирование участника
/// </summary>
public class pl_ParticipantTests
{
    public int Id { get; set; }
    public int ParticipantId { get; set; }
    public int SheduleId { get; set; }
    public string KimNumber { get; set; }
}
