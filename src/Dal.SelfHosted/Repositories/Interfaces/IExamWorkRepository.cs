/*
 * Declares reads for one running exam work: its blanks, deadline, remaining time, complect name,
 * confirmation flags and keyboard use. The time results are nullable.
 */
using WELSAREX.Dal.SelfHosted.Models;

namespace WELSAREX.Dal.SelfHosted.Repositories.Interfaces;

/// <summary>
/// Экзаменационные работы
/// </summary>
public interface IExamWorkRepository
{
    IEnumerable<Blank> GetBlanks(int examWorkId);
    DateTime? GetTimeTill(int examWorkId);
    int? GetRemainingTime(int examWorkId);
    string GetComplectName(int examWorkId);
    bool GetBlanksConfirmed(int examWorkId);
    bool GetNoLabComplectConfirmed(int examWorkId);
    bool GetUsesKeyboard(int examWorkId);
}
