namespace WELSAREX.Models.SelfHosted;

/// <summary>
/// Состояние настроек экзаменов под отдельным ключом кэша
/// </summary>
public class ExamSetUpRefactored
{
}
