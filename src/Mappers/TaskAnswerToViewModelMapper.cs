/*
 * Builds a TaskAnswerViewModel from a TaskAnswer by copying its scalar fields and projecting the
 * key, answer details with their diffs, criteria and classifiers into view-model objects. The
 * nested sequences are lazy LINQ Select projections, so they are evaluated only when enumerated,
 * reading the source model's collections at that time.
 */
using WELSAREX.Dal.SelfHosted.Models;
using System.Linq;
using System.Web;

namespace WELSAREX.Web.SelfHosted.Mappers
{
    public class TaskAnswerToViewModelMapper :
        IMapper<TaskAnswer, TaskAnswerViewModel>
    {
        /// <summary>
        /// Null handling differs per member: a null Key, Diffs or Classifiers maps to null, while a
        /// null Details, Criterias or key Details makes Select throw ArgumentNullException.
        /// </summary>
        public TaskAnswerViewModel Map(TaskAnswer task)
        {
            // Answer text falls back to HtmlText when AnswerText is null, and a criterion without
            // a ResultMark gets null Mark and ResultMarkId.
            return new TaskAnswerViewModel
            {
                TextId = task.HtmlTextId,
                Text = task.HtmlText,
                PrimaryBall = task.PrimaryBall,
                AnswerBlank = task.AnswerBlank,
                HideKeys = task.HideKeys,

                Key = task.Key != null ? new KeyViewModel
                {
                    MaxMark = task.Key.MaxMark,
                    Details = task.Key.Details
                        .Select(d => new KeyDetailsViewModel
                        {
                            Number = d.KeyNumber,
                            Text = d.KeyText
                        })
                } : null,

                Details = task.Details.Select(d => new AnswerDetailsViewModel
                {
                    Number = d.AnswerNumber,
                    Text = d.AnswerText ?? d.HtmlText,
                    FileId = d.FileId,
                    Filename = d.FileName,
                    Diffs = d.Diffs?.Select(x => new DiffViewModel
                    {
                        StartA = x.StartA,
                        StartB = x.StartB,
                        DeletedA = x.DeletedA,
                        InsertedB = x.InsertedB
                    })
                }),

                Criterias = task.Criterias
                    .Select(x => new CriteriaViewModel
                    {
                        Number = x.Number,
                        Name = x.Name,
                        MaxMark = x.MaxMark,
                        Text = x.HtmlText,
                        Mark = x.ResultMark?.Ball,
                        ResultMarkId = x.ResultMark?.Id
                    }),
                Classifiers = task.Classifiers?.Select(x => new ClassifierViewModel
                {
                    Name = x.Name,
                    Value = x.Value
                })
            };
        }
    }
}
