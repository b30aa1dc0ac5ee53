using WELSAREX.Dal.SelfHosted.Models;

namespace WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

/// <summary>
/// Сведения об активном подготовленном экзамене
/// </summary>
public interface IExamSetUpRepository
{
    ActiveExamInfo GetActiveExamInfo();
    CurrentPlaceNameDto GetCurrentPlaceNameDto();
}
