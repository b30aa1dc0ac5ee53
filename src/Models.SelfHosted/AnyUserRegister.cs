namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Данные, по которым ищут участника: ФИО и документ
/// </summary>
public class AnyUserRegister
{
    public string Surname { get; set; }
    public string Name { get; set; }
    public string SecondName { get; set; }
    public string DocumentSeries { get; set; }
    public string DocumentNumber { get; set; }
}
