namespace WELSAREX.Dal.SelfHosted.Models;

/// <summary>
/// Посадочное место активного подготовленного экзамена
/// </summary>
public class CurrentPlaceNameDto
{
    public bool? IsOvz { get; set; }
}
