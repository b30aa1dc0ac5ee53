namespace WELSAREX.Models.SelfHosted.Dto;

/// <summary>
/// ФИО и документ участника
/// </summary>
public class UserNameAndDocument : UserFullName
{
    public string DocumentSeries { get; set; }
    public string DocumentNumber { get; set; }
}
