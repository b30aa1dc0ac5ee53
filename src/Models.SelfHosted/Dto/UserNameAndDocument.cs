namespace WELSAREX.Models.SelfHosted.Dto;

/// <summary>
/// ФИО и документ участника
/// </summary>
public class UserNameAndDocument
{
}
