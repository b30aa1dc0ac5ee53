using WELSAREX.Models.SelfHosted;

namespace WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

/// <summary>
/// Выгрузка данных работы
/// </summary>
public interface IKogeDataExportRepository
{
    ExamAnswers GetExamAnswers(int examWorkId);
}
