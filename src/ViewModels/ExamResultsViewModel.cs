/*
 * Bundles the data a results view needs for one exam work. This covers exam info, counts by
 * status, knowledge level, marks, characteristics, tasks and blanks. It also holds the
 * participant's id and name, timing, confirmation flags and task counts. Most collections are
 * exposed as IEnumerable, while Tasks is a List so it can be modified.
 */
using System;
using System.Collections.Generic;
using WELSAREX.Dal.SelfHosted.Models;
using WELSAREX.Dal.SelfHosted.Models.ExamResults;

namespace WELSAREX.Web.SelfHosted.ViewModels
{
    public class ExamResultsViewModel
    {
        public ExamInfo Info { get; set; }
        public CountByStatus CountByStatus { set; get; }
        public string KnowLevel { get; set; }
        public MarkInfo MarkInfo { get; set; }
        public IEnumerable<Characteristics> Characteristics { get; set; }
        public List<TaskItemDto> Tasks { set; get; }
        public IEnumerable<BlankModel> Blanks { set; get; }

        public int UserId { set; get; }
        public string UserFio { set; get; }
        /// <summary>
        /// Nullable, so a view must handle the case where no end time is set.
        /// </summary>
        public DateTime? TimeTill { set; get; }
        /// <summary>
        /// Typed as object, so any value can be stored here and readers must know its actual type.
        /// </summary>
        public object RemainigTime { set; get; }
        public bool HasNextExamPart { set; get; }
        public string ComplectName { set; get; }
        public IEnumerable<string> BlankNumbers { set; get; }

        public bool BlanksConfirmation { set; get; }
        public bool NoLabComplectConfirmation { set; get; }
        public bool UsesKeyboard { get; set; }

        /// <summary>
        /// Контрольная сумма
        /// </summary>
        public string CheckSum { get; set; }

        public int TotalFilesTasksCount { get; set; }
        public int TotalVoiceTasksCount { get; set; }
        public bool WasParticipantPresent { get; set; }

        /// <summary>
        /// Общее число заданий в работе, кроме автоответов
        /// </summary>
        public int TotalTasksCount { get; set; }
    }
}
