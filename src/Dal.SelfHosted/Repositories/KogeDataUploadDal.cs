/*
 * Writes a loaded seating and KIM archive into the local SQLite database and removes an earlier
 * load for the same exam date. Every query runs on the connection of the transaction given to
 * SetTransaction, so that call comes first, and committing is left to the caller. The Upload
 * methods insert single rows in the order the caller chooses; most return the new local Id, which
 * the caller puts into child rows, while lookup tables keep their source Ids. Schedule and subject
 * test rows are stamped with the exam date so the Delete methods can find them again, and
 * GenerateUserLogins runs after seating to build accounts.
 */
using System.Data;
using Dapper;
using Microsoft.AspNetCore.Identity;
using WELSAREX.Dal.SelfHosted.Models;
using WELSAREX.Dal.SelfHosted.Models.KogeDto;
using WELSAREX.Models.SelfHosted;
using WELSAREX.Models.SelfHosted.Dto;
using WELSAREX.Web.SelfHosted.Identity;
using WELSAREX.Web.SelfHosted.UserStore_Dal;

namespace WELSAREX.Dal.SelfHosted.Repositories;

/// <summary>
/// Запись архивов рассадки и КИМ в БД. Все методы работают в транзакции, переданной SetTransaction.
/// </summary>
public class KogeDataUploadDal
{
    /// <summary>
    /// Null until SetTransaction is called, so every query member except UploadKimFiles throws
    /// NullReferenceException through Con before that.
    /// </summary>
    private IDbTransaction _tx;

    private IDbConnection Con => _tx.Connection;

    /// <summary>
    /// Can be called again to move later calls onto another transaction; nothing here commits or
    /// disposes it.
    /// </summary>
    public void SetTransaction(IDbTransaction tx)
    {
        _tx = tx;
    }

    /// <summary>
    /// Appends RETURNING Id so the insert returns the new key in one round trip, so the SQL must be
    /// a single INSERT without a trailing semicolon or its own RETURNING clause.
    /// </summary>
    private int Insert(string sql, object param)
    {
        return Con.ExecuteScalar<int>(sql + " RETURNING Id", param, _tx);
    }

    private void Execute(string sql, object param = null)
    {
        Con.Execute(sql, param, _tx);
    }

    /// <summary>
    /// Drops the time of day, so every DateTime on the same calendar day gives the same yyyy-MM-dd
    /// key; all ExamDate columns are written and matched with it.
    /// </summary>
    private static string Day(DateTime date) => date.ToString("yyyy-MM-dd");

    public bool SpecificationAlreadyLoaded(DateTime date)
    {
        // Compares ExamDate as text, so only rows stored in the same yyyy-MM-dd form are found.
        return Con.ExecuteScalar<long>("SELECT count(*) FROM koge_Specifications WHERE ExamDate = @day", new { day = Day(date) }, _tx) > 0;
    }

    /// <summary>
    /// Удаляет план на дату: подготовленные экзамены, тестирования участников и расписание
    /// </summary>
    public void DeletePreviousPlannedOnDate(DateTime date)
    {
        // Runs first because its subquery reaches the exams through sh_ExamShedule.ExamDate;
        // clearing the schedule before it would leave those exams and their seats unreachable.
        DeletePlanningOnDate(date);
        var day = new { day = Day(date) };
        // Participant tests are found through their schedule row, so they must go before
        // sh_ExamShedule; the tables after it match their own ExamDate directly.
        Execute("DELETE FROM pl_ParticipantTests WHERE SheduleId IN (SELECT Id FROM sh_ExamShedule WHERE ExamDate = @day)", day);
        Execute("DELETE FROM sh_ExamShedule WHERE ExamDate = @day", day);
        Execute("DELETE FROM sh_ExamDayPeriods WHERE ExamDate = @day", day);
        Execute("DELETE FROM sh_ExamDays WHERE ExamDate = @day", day);
        Execute("DELETE FROM main_SubjectTests WHERE ExamDate = @day", day);
    }

    /// <summary>
    /// Удаляет подготовленные экзамены на дату с их посадочными местами, работниками и файлами
    /// </summary>
    public void DeletePlanningOnDate(DateTime date)
    {
        // Each statement below re-evaluates this subquery, so koge_PPEExams is deleted last; once
        // those rows are gone the other deletes would match nothing.
        const string exams = "SELECT e.Id FROM koge_PPEExams e JOIN sh_ExamShedule s ON s.Id = e.ExamSheduleID WHERE s.ExamDate = @day";
        var day = new { day = Day(date) };
        Execute($"DELETE FROM koge_ParticipantsExamPlaces WHERE PPEExamsID IN ({exams})", day);
        Execute($"DELETE FROM koge_WorkerOnExam WHERE PPEExamsID IN ({exams})", day);
        Execute($"DELETE FROM koge_ExamFiles WHERE ExamID IN ({exams})", day);
        Execute($"DELETE FROM koge_PPEExams WHERE Id IN ({exams})", day);
    }

    /// <summary>
    /// Учётные записи для участников и работников плана: логин из pl_UserInfo, пароль из их кода активации
    /// (в нижнем регистре). Участникам (роль participants) e-mail считается подтверждённым, работникам
    /// (роль techspec) нет: специалист входит без e-mail. Новая запись вставляется запросом Sql.CreateAsync, повторная
    /// загрузка обновляет пароль.
    /// </summary>
    public void GenerateUserLogins()
    {
        // UNION drops fully identical rows, so a person seated twice with the same code and role
        // is handled once, while the same login with another code or role gives another row.
        // People without a login get no account.
        var logins = Con.Query<(string Login, string Surname, string Name, string Password, string Role)>(@"
            SELECT u.Login, u.Surname, u.Name, c.Code, 'participants' FROM koge_ParticipantsExamPlaces p
              JOIN pl_ParticipantTests t ON t.Id = p.ParticipantTestID
              JOIN pl_UserInfo u ON u.Id = t.ParticipantId
              JOIN koge_ActivationCodes c ON c.Id = p.ParticipantPasswordID
             WHERE u.Login IS NOT NULL
            UNION
            SELECT u.Login, u.Surname, u.Name, c.Code, 'techspec' FROM koge_WorkerOnExam w
              JOIN pl_StationWorkers s ON s.Id = w.StationWorkerID
              JOIN pl_UserInfo u ON u.Id = s.UserInfoId
              JOIN koge_ActivationCodes c ON c.Id = w.WorkerPasswordID
             WHERE u.Login IS NOT NULL", transaction: _tx);

        // The default hasher's output depends only on the password, so passing null for the user
        // below is enough.
        var hasher = new PasswordHasher<User>();
        foreach (var login in logins)
        {
            // The activation code is hashed lowercased, so it verifies only if the entered code is
            // lowercased the same way.
            var hash = hasher.HashPassword(null, login.Password.ToLower());
            // Null when no account has this login, which selects the create branch.
            var userId = Con.ExecuteScalar<string>("SELECT Id FROM AspNetUsers WHERE UserName = @Login", new { login.Login }, _tx);
            if (userId == null)
            {
                // Fresh GUIDs form the Id and security stamp, and LockoutEnabled lets repeated
                // failed sign-ins lock the account.
                var user = new User
                {
                    Id = Guid.NewGuid().ToString(),
                    FirstName = login.Name,
                    LastName = login.Surname,
                    UserName = login.Login,
                    PasswordHash = hash,
                    SecurityStamp = Guid.NewGuid().ToString(),
                    EmailConfirmed = login.Role == "participants",
                    LockoutEnabled = true
                };
                Execute(Sql.CreateAsync, user);
                userId = user.Id;
            }
            else
            {
                // A reload only replaces the password and clears the failure count and lockout
                // end, so a locked account opens again with the new code. When one login comes
                // from two rows, the later row's password wins.
                Execute("UPDATE AspNetUsers SET PasswordHash = @hash, AccessFailedCount = 0, LockoutEnd = NULL WHERE Id = @userId", new { hash, userId });
            }

            // OR IGNORE skips a row that would break a constraint instead of failing the
            // transaction, so repeated roles and memberships do not abort the load.
            Execute("INSERT OR IGNORE INTO AspNetRoles (Name) VALUES (@Role)", new { login.Role });
            // Finds the role Id by name, so this works whether the role was just inserted or
            // already existed.
            Execute("INSERT OR IGNORE INTO AspNetUserRoles (UserId, RoleId) SELECT @userId, Id FROM AspNetRoles WHERE Name = @Role",
                new { userId, login.Role });
        }
    }

    /// <summary>
    /// Архив КИМ (без данных), привязанный к активному подготовленному экзамену
    /// </summary>
    public KimFile GetKimFileWithoutDataForPreparedExam()
    {
        var examId = Con.ExecuteScalar<int?>(ExamSql.PreparedExamId, transaction: _tx);
        // Returns null when the file query finds no row.
        return Con.QueryFirstOrDefault<KimFile>(ExamSql.KimFileWithoutData, new { examId }, _tx);
    }

    public void DeleteKogeExamFilesAndKimFilesByExamId(int kimFileId)
    {
        // Link rows go first because they refer to the file row; the parameter is a kim_Files Id.
        Execute("DELETE FROM koge_ExamFiles WHERE FileID = @kimFileId", new { kimFileId });
        Execute("DELETE FROM kim_Files WHERE Id = @kimFileId", new { kimFileId });
    }

    public int GetSubjectCodeByPPEExamId(int examId)
    {
        // Dapper returns 0 when the exam has no schedule row.
        return Con.ExecuteScalar<int>(@"
            SELECT s.SubjectCode FROM koge_PPEExams e JOIN sh_ExamShedule s ON s.Id = e.ExamSheduleID WHERE e.Id = @examId",
            new { examId }, _tx);
    }

    public DateTime GetPreparedExamDate()
    {
        // Embeds the active prepared exam query as a subquery to need one round trip. It reads the
        // schedule's Date column rather than the ExamDate stamp and gives DateTime's default when
        // nothing matches.
        return Con.ExecuteScalar<DateTime>($@"
            SELECT s.Date FROM koge_PPEExams e JOIN sh_ExamShedule s ON s.Id = e.ExamSheduleID WHERE e.Id = ({ExamSql.PreparedExamId})",
            transaction: _tx);
    }

    /// <summary>
    /// Коды и названия предметов (Id — код предмета)
    /// </summary>
    public List<NamedDto> GetAllSubjectCodes()
    {
        // DISTINCT applies to the Code and Name pair, so one code listed under two names appears
        // twice.
        return Con.Query<NamedDto>("SELECT DISTINCT Code AS Id, Name FROM main_SubjectExams", transaction: _tx).ToList();
    }

    public int UploadKimFiles(kim_Files file, IDbTransaction tx)
    {
        // Uses the transaction passed in instead of the one from SetTransaction, so it also works
        // before SetTransaction. The returned Id is the FileID later linked through
        // koge_ExamFiles.
        return tx.Connection.ExecuteScalar<int>(@"
            INSERT INTO kim_Files (FileName, MimeType, FileSize, LinkTypeId, Checksum, CreateDate, Data)
            VALUES (@FileName, @MimeType, @FileSize, @LinkTypeId, @Checksum, @CreateDate, @Data) RETURNING Id", file, tx);
    }

    public void UploadKogeExamFiles(koge_ExamFiles item)
    {
        Execute("INSERT INTO koge_ExamFiles (ExamID, FileID, FileType) VALUES (@ExamID, @FileID, @FileType)", item);
    }

    public int UploadKogeWorkerOnExam(koge_WorkerOnExam item)
    {
        // GenerateUserLogins later follows WorkerPasswordID to koge_ActivationCodes and
        // StationWorkerID to pl_StationWorkers to build this worker's account.
        return Insert(@"INSERT INTO koge_WorkerOnExam (WorkerPasswordID, AuditoriumID, PPEExamsID, StationWorkerID, SWorkerPositionID)
            VALUES (@WorkerPasswordID, @AuditoriumID, @PPEExamsID, @StationWorkerID, @SWorkerPositionID)", item);
    }

    public int UploadKogeParticipantsExamPlaces(koge_ParticipantsExamPlaces item)
    {
        // GenerateUserLogins joins on ParticipantPasswordID and ParticipantTestID, so these must
        // hold Ids from UploadKogeActivationCodes and UploadPlParticipantTests for the participant
        // to get an account.
        return Insert(@"INSERT INTO koge_ParticipantsExamPlaces (ParticipantPasswordID, AuditoriumID, PPEExamsID, ParticipantTestID, PlaceRowNum, PlaceColNum)
            VALUES (@ParticipantPasswordID, @AuditoriumID, @PPEExamsID, @ParticipantTestID, @PlaceRowNum, @PlaceColNum)", item);
    }

    public int UploadPlParticipantTests(pl_ParticipantTests item)
    {
        // DeletePreviousPlannedOnDate removes these rows through the ExamDate of the schedule row
        // named by SheduleId.
        return Insert("INSERT INTO pl_ParticipantTests (ParticipantId, SheduleId, KimNumber) VALUES (@ParticipantId, @SheduleId, @KimNumber)", item);
    }

    public void UploadKogeDocumentTypes(koge_DocumentTypes item)
    {
        // OR REPLACE keeps the archive's Id, so a lookup row loaded twice overwrites the
        // conflicting row instead of failing; the lookup uploads below behave the same way.
        Execute("INSERT OR REPLACE INTO koge_DocumentTypes (Id, Name) VALUES (@Id, @Name)", item);
    }

    public void UploadKogeFileTypes(koge_FileTypes item)
    {
        Execute("INSERT OR REPLACE INTO koge_FileTypes (Id, Name) VALUES (@Id, @Name)", item);
    }

    public void UploadKimcFileLinkTypes(kimc_FileLinkTypes item)
    {
        Execute("INSERT OR REPLACE INTO kimc_FileLinkTypes (Id, Name) VALUES (@Id, @Name)", item);
    }

    public void UploadKogePPEExamStatuses(koge_PPEExamStatuses item)
    {
        Execute("INSERT OR REPLACE INTO koge_PPEExamStatuses (Id, Name) VALUES (@Id, @Name)", item);
    }

    public void UploadPlRegions(pl_Regions item)
    {
        Execute("INSERT OR REPLACE INTO pl_Regions (Id, Name) VALUES (@Id, @Name)", item);
    }

    public int UploadKimcParallels(kimc_Parallels item)
    {
        return Insert("INSERT INTO kimc_Parallels (Code, Name, Uid) VALUES (@Code, @Name, @Uid)", item);
    }

    public int UploadKogeActivationCodes(koge_ActivationCodes item)
    {
        // Its Code is read back by GenerateUserLogins as the account password.
        return Insert("INSERT INTO koge_ActivationCodes (Code) VALUES (@Code)", item);
    }

    public int UploadKimDocumentList(kim_DocumentList item)
    {
        return Insert("INSERT INTO kim_DocumentList (Name) VALUES (@Name)", item);
    }

    /// <summary>
    /// Id участника — Id его pl_UserInfo, поэтому вставляется как есть
    /// </summary>
    public void UploadPlParticipants(pl_Participants item)
    {
        Execute("INSERT OR REPLACE INTO pl_Participants (Id, OOId, ClassId, IsOvz) VALUES (@Id, @OOId, @ClassId, @IsOvz)", item);
    }

    public int UploadPlClasses(pl_Classes item)
    {
        return Insert("INSERT INTO pl_Classes (OOBuildingId, OOId, ParallelId, Name) VALUES (@OOBuildingId, @OOId, @ParallelId, @Name)", item);
    }

    public int UploadKogePPEExam(koge_PPEExams item)
    {
        // The Delete methods reach this exam only through the ExamDate of its ExamSheduleID row.
        return Insert(@"INSERT INTO koge_PPEExams (PPEID, ExamSheduleID, ActivationCodeID, PpeExamGuid, CreatedDate)
            VALUES (@PPEID, @ExamSheduleID, @ActivationCodeID, @PpeExamGuid, @CreatedDate)", item);
    }

    public int UploadShExamShedule(sh_ExamShedule item, DateTime date, int subjectCode)
    {
        // ExamDate comes from the date argument rather than from item and is the stamp both Delete
        // methods match on. item.Date goes to the separate Date column that GetPreparedExamDate
        // reads.
        return Insert(@"INSERT INTO sh_ExamShedule (ExamDayPeriodId, Date, ExamDate, SubjectCode) VALUES (@ExamDayPeriodId, @Date, @day, @subjectCode)",
            new { item.ExamDayPeriodId, item.Date, day = Day(date), subjectCode });
    }

    public int UploadShExamDayPeriods(sh_ExamDayPeriods item, DateTime date, int subjectCode)
    {
        return Insert("INSERT INTO sh_ExamDayPeriods (ExamDayId, ExamDate, SubjectCode) VALUES (@ExamDayId, @day, @subjectCode)",
            new { item.ExamDayId, day = Day(date), subjectCode });
    }

    public int UploadShExamDays(sh_ExamDays item, DateTime date, int subjectCode)
    {
        return Insert("INSERT INTO sh_ExamDays (SubjectTestId, ExamDate, SubjectCode) VALUES (@SubjectTestId, @day, @subjectCode)",
            new { item.SubjectTestId, day = Day(date), subjectCode });
    }

    public int UploadMainSubjectTests(main_SubjectTests item, DateTime date, int subjectCode)
    {
        // The ExamDate stamp lets DeletePreviousPlannedOnDate remove the day's subject tests
        // directly.
        return Insert(@"INSERT INTO main_SubjectTests (HtmlTextId, TestId, SubjectExamsId, ParallelId, ExamDate, SubjectCode)
            VALUES (@HtmlTextId, @TestId, @SubjectExamsId, @ParallelId, @day, @subjectCode)",
            new { item.HtmlTextId, item.TestId, item.SubjectExamsId, item.ParallelId, day = Day(date), subjectCode });
    }

    public int UploadState(State item)
    {
        return Insert("INSERT INTO State (MachineId, Name) VALUES (@MachineId, @Name)", item);
    }

    public int UploadStateMachine(StateMachine item)
    {
        return Insert("INSERT INTO StateMachine (Name) VALUES (@Name)", item);
    }

    public int UploadMainTest(main_Test item)
    {
        return Insert("INSERT INTO main_Test (HtmlTextId, Name, Description, Duration) VALUES (@HtmlTextId, @Name, @Description, @Duration)", item);
    }

    public int UploadKimHtmlXmlText(kim_HtmlXmlText item)
    {
        return Insert("INSERT INTO kim_HtmlXmlText (ParentId, NumberInGroup, Html) VALUES (@ParentId, @NumberInGroup, @Html)", item);
    }

    public int UploadMainSubjects(main_Subjects item)
    {
        return Insert("INSERT INTO main_Subjects (Code, Name) VALUES (@Code, @Name)", item);
    }

    public int UploadMainSubjectExams(main_SubjectExams item)
    {
        return Insert("INSERT INTO main_SubjectExams (Code, Name, GroupId, SubjectId) VALUES (@Code, @Name, @GroupId, @SubjectId)", item);
    }

    public int UploadPlcSWorkerPositions(plc_SWorkerPositions item)
    {
        return Insert("INSERT INTO plc_SWorkerPositions (Name) VALUES (@Name)", item);
    }

    public int UploadPlStationWorkers(pl_StationWorkers item)
    {
        return Insert("INSERT INTO pl_StationWorkers (OOId, PositionId, UserInfoId) VALUES (@OOId, @PositionId, @UserInfoId)", item);
    }

    public int UploadPlUserInfo(pl_UserInfo item)
    {
        // Login may be null, and GenerateUserLogins creates no account for such a person.
        return Insert(@"INSERT INTO pl_UserInfo (Login, Surname, Name, SecondName, DocumentTypeId, DocumentSeries, DocumentNumber)
            VALUES (@Login, @Surname, @Name, @SecondName, @DocumentTypeId, @DocumentSeries, @DocumentNumber)", item);
    }

    public int UploadPlMSU(pl_MSU item)
    {
        return Insert("INSERT INTO pl_MSU (RegionId, Name) VALUES (@RegionId, @Name)", item);
    }

    public int UploadPlOO(pl_OO item)
    {
        return Insert("INSERT INTO pl_OO (MsuId, Name) VALUES (@MsuId, @Name)", item);
    }

    public int UploadKogePPE(koge_PPE item)
    {
        return Insert("INSERT INTO koge_PPE (SchoolID, Code, Name) VALUES (@SchoolID, @Code, @Name)", item);
    }

    public int UploadKogeAuditoriums(koge_Auditoriums item)
    {
        return Insert("INSERT INTO koge_Auditoriums (PPEID, Code, Name) VALUES (@PPEID, @Code, @Name)", item);
    }
}
