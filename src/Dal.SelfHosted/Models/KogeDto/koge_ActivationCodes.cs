namespace WELSAREX.Dal.SelfHosted.Models.KogeDto;

/// <summary>
/// Код активации (пароль участника или работника, код организатора)
/// </summary>
public class koge_ActivationCodes
{
    public int Id { get; set; }
    public string Code { get; set; }
}
