/*
 * One seat of an auditorium with its participant: name and document, auditorium code and name, row
 * and column kept as strings, and a Selected flag.
 */
namespace WELSAREX.Models.SelfHosted.Dto;

/// <summary>
/// Участник на посадочном месте аудитории
/// </summary>
public class ParticipantPlaceInfo
{
    public int PlaceId { get; set; }
    public string Surname { get; set; }
    public string Name { get; set; }
    public string SecondName { get; set; }
    public string DocumentSeries { get; set; }
    public string DocumentNumber { get; set; }
    public string AuditoriumCode { get; set; }
    public string AuditoriumName { get; set; }
    public string PlaceRowNum { get; set; }
    public string PlaceColNum { get; set; }
    public bool Selected { get; set; }
}
