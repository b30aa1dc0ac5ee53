/*
 * Flat search hit for a participant: personal and document fields, class and school as display
 * strings, plus ExamId and ParticipantExamPlaceId, which tie the hit to its exam and seat.
 */
namespace WELSAREX.Models.SelfHosted.Dto;

/// <summary>
/// Участник активного подготовленного экзамена, найденный по ФИО и/или документу
/// </summary>
public class FoundParticipant
{
    public int Id { get; set; }
    public string Surname { get; set; }
    public string Name { get; set; }
    public string SecondName { get; set; }
    public string DocumentSeries { get; set; }
    public string DocumentNumber { get; set; }
    public int DocumentType { get; set; }
    public string Class { get; set; }
    public string School { get; set; }
    public int ExamId { get; set; }
    public int ParticipantExamPlaceId { get; set; }
}
