namespace WELSAREX.Dal.SelfHosted.Repositories;

/// <summary>
/// Общие части запросов: активный подготовленный экзамен, участник на его посадочном месте, расписание и настройки теста
/// </summary>
public static class ExamSql
{
    /// <summary>
    /// Подготовленный экзамен, с которым работает станция: тот, чей статус она ставила последним
    /// </summary>
    public const string PreparedExamId =
        "SELECT Id FROM koge_PPEExams WHERE StatusChanged IS NOT NULL ORDER BY StatusChanged DESC, Id DESC LIMIT 1";

    /// <summary>
    /// Подготовленный экзамен e, его посадочное место p (за которым работает станция), тестирование t, участник u,
    /// строка расписания s
    /// </summary>
    public const string Seat = @"koge_PPEExams e
        JOIN sh_ExamShedule s ON s.Id = e.ExamSheduleID
        JOIN koge_ParticipantsExamPlaces p ON p.Id = e.ParticipantExamPlaceId
        JOIN pl_ParticipantTests t ON t.Id = p.ParticipantTestID
        JOIN pl_UserInfo u ON u.Id = t.ParticipantId";

    /// <summary>
    /// Работа w, её подготовленный экзамен e и строка расписания s
    /// </summary>
    public const string WorkSchedule = @"ExamWorks w
        JOIN koge_PPEExams e ON e.Id = w.PreparedExamId
        JOIN sh_ExamShedule s ON s.Id = e.ExamSheduleID";

    /// <summary>
    /// Тест по предмету (d.SubjectTestId) строки расписания s
    /// </summary>
    public const string SubjectTestOfSchedule = @"
        JOIN sh_ExamDayPeriods dp ON dp.Id = s.ExamDayPeriodId
        JOIN sh_ExamDays d ON d.Id = dp.ExamDayId";

    /// <summary>
    /// Настройки теста ts из спецификации для предмета и даты строки расписания s
    /// </summary>
    public const string TestSettingsOfSchedule =
        " LEFT JOIN main_TestSettings ts ON ts.SubjectCode = s.SubjectCode AND ts.ExamDate = s.ExamDate";

    /// <summary>
    /// Ответ a дан: не пустой
    /// </summary>
    public const string Answered = "(a.Answer IS NOT NULL AND a.Answer <> '')";

    /// <summary>
    /// Архив КИМ (без данных), привязанный к подготовленному экзамену @examId
    /// </summary>
    public const string KimFileWithoutData = @"
        SELECT f.Id, f.FileName AS Name, f.MimeType, f.Checksum FROM kim_Files f
          JOIN koge_ExamFiles ef ON ef.FileID = f.Id AND ef.FileType = 1
         WHERE ef.ExamID = @examId";
}
