/*
 * Holds one task of a work: its text and answer blank, the key with its maximum mark, the
 * participant's answer parts with their diffs, the marking criteria and the classifier values.
 * TaskAnswerViewModel has the same shape; it renames the fields for display and flattens each
 * criterion's ResultMark.
 */
namespace WELSAREX.Dal.SelfHosted.Models;

/// <summary>
/// Задание работы с ответом участника, ключом и критериями
/// </summary>
public class TaskAnswer
{
    public int? HtmlTextId { get; set; }
    public string HtmlText { get; set; }
    public int? PrimaryBall { get; set; }
    public string AnswerBlank { get; set; }
    public bool HideKeys { get; set; }
    public TaskKey Key { get; set; }
    public IEnumerable<TaskAnswerDetail> Details { get; set; }
    public IEnumerable<TaskCriteria> Criterias { get; set; }
    public IEnumerable<TaskClassifier> Classifiers { get; set; }
}

public class TaskKey
{
    public int? MaxMark { get; set; }
    public IEnumerable<TaskKeyDetail> Details { get; set; }
}

public class TaskKeyDetail
{
    public int KeyNumber { get; set; }
    public string KeyText { get; set; }
}

public class TaskAnswerDetail
{
    public int AnswerNumber { get; set; }
    public string AnswerText { get; set; }
    public string HtmlText { get; set; }
    public int? FileId { get; set; }
    public string FileName { get; set; }
    /// <summary>
    /// Diffs are kept per answer part. Each diff gives start positions in A and B with counts
    /// deleted from A and inserted into B.
    /// </summary>
    public IEnumerable<TaskAnswerDiff> Diffs { get; set; }
}

public class TaskAnswerDiff
{
    public int StartA { get; set; }
    public int StartB { get; set; }
    public int DeletedA { get; set; }
    public int InsertedB { get; set; }
}

public class TaskCriteria
{
    public int Number { get; set; }
    public string Name { get; set; }
    public int? MaxMark { get; set; }
    public string HtmlText { get; set; }
    /// <summary>
    /// The view model splits this into Mark and ResultMarkId, both nullable.
    /// </summary>
    public TaskResultMark ResultMark { get; set; }
}

public class TaskResultMark
{
    public int Id { get; set; }
    public int Ball { get; set; }
}

public class TaskClassifier
{
    public string Name { get; set; }
    public string Value { get; set; }
}
