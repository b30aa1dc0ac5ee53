namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Состояние настроек экзаменов; кэш хранит его целиком, отдельные поля никто не читает
/// </summary>
public class ExamSetUp
{
}
