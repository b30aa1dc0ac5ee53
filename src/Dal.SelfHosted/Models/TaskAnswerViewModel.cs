/*
 * Display form of TaskAnswer with shorter names: HtmlTextId and HtmlText become TextId and Text,
 * KeyNumber and KeyText become Number and Text, and so on. AnswerDetailsViewModel drops the
 * per-part HTML. CriteriaViewModel replaces the nested ResultMark with nullable Mark and
 * ResultMarkId.
 */
namespace WELSAREX.Dal.SelfHosted.Models;

/// <summary>
/// Задание с ответом для показа
/// </summary>
public class TaskAnswerViewModel
{
    public int? TextId { get; set; }
    public string Text { get; set; }
    public int? PrimaryBall { get; set; }
    public string AnswerBlank { get; set; }
    public bool HideKeys { get; set; }
    public KeyViewModel Key { get; set; }
    public IEnumerable<AnswerDetailsViewModel> Details { get; set; }
    public IEnumerable<CriteriaViewModel> Criterias { get; set; }
    public IEnumerable<ClassifierViewModel> Classifiers { get; set; }
}

public class KeyViewModel
{
    public int? MaxMark { get; set; }
    public IEnumerable<KeyDetailsViewModel> Details { get; set; }
}

public class KeyDetailsViewModel
{
    public int Number { get; set; }
    public string Text { get; set; }
}

public class AnswerDetailsViewModel
{
    public int Number { get; set; }
    public string Text { get; set; }
    public int? FileId { get; set; }
    public string Filename { get; set; }
    public IEnumerable<DiffViewModel> Diffs { get; set; }
}

public class DiffViewModel
{
    public int StartA { get; set; }
    public int StartB { get; set; }
    public int DeletedA { get; set; }
    public int InsertedB { get; set; }
}

public class CriteriaViewModel
{
    public int Number { get; set; }
    public string Name { get; set; }
    public int? MaxMark { get; set; }
    public string Text { get; set; }
    /// <summary>
    /// Nullable although TaskResultMark.Ball is not, so a criterion without a ResultMark stays
    /// distinct from a zero mark.
    /// </summary>
    public int? Mark { get; set; }
    public int? ResultMarkId { get; set; }
}

public class ClassifierViewModel
{
    public string Name { get; set; }
    public string Value { get; set; }
}
