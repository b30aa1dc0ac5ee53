namespace WELSAREX.Models.SelfHosted.Enums;

/// <summary>
/// Результат сравнения найденных посадочных мест участника
/// </summary>
public enum ParticipantPlaceCompareEnum
{
    Success = 1,
    DifferentParticipants = 2,
    DifferentExams = 3
}
