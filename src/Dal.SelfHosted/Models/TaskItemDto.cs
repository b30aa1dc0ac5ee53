/*
 * Row of a work's task list with the question, answer and key text; HasAnswer and IsVoice are kept
 * as int flags rather than bool.
 */
namespace WELSAREX.Dal.SelfHosted.Models;

/// <summary>
/// Задание работы в списке результатов
/// </summary>
public class TaskItemDto
{
    public int VariantTaskId { get; set; }
    public int Number { get; set; }
    public string QuestionText { get; set; }
    public string Answer { get; set; }
    public string KeyText { get; set; }
    public int? NumberInGroup { get; set; }
    public int HasAnswer { get; set; }
    public int IsVoice { get; set; }
    public int? TaskGroupId { get; set; }
}
