/*
 * Declares reads of an exam work's tasks: the results list, the Preprof results, and one task
 * answer with classifiers on request.
 */
using WELSAREX.Dal.SelfHosted.Models;

namespace WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

/// <summary>
/// Задания экзаменационной работы
/// </summary>
public interface ITaskRepository
{
    List<TaskItemDto> GetExamResults(int examWorkId);
    IEnumerable<TaskItemDto> GetExamPreprofResults(int examWorkId);
    TaskAnswer GetTask(int variantTaskId, int examWorkId, bool withClassifiers);
}
