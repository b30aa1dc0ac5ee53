namespace WELSAREX.Dal.SelfHosted.Models;

/// <summary>
/// Посадочное место активного подготовленного экзамена
/// </summary>
public class CurrentPlaceNameDto
{
    public string AuditoriumName { get; set; }
    public string PlaceRowNum { get; set; }
    public string PlaceColNum { get; set; }
    public bool? IsOvz { get; set; }
}
