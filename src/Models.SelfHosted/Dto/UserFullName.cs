/*
 * Three name parts of a participant, each kept as a separate string.
 */
namespace WELSAREX.Models.SelfHosted.Dto;

/// <summary>
/// ФИО участника
/// </summary>
public class UserFullName
{
    public string Surname { get; set; }
    public string Name { get; set; }
    public string SecondName { get; set; }
}
