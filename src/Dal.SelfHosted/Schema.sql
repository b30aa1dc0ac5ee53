-- Структура БД станции (SQLite). Скрипт повторяем: таблицы создаются, только если их нет.

-- Справочники из архива рассадки (Id из архива)
CREATE TABLE IF NOT EXISTS koge_DocumentTypes (Id INTEGER PRIMARY KEY, Name TEXT);
CREATE TABLE IF NOT EXISTS koge_PPEExamStatuses (Id INTEGER PRIMARY KEY, Name TEXT);
CREATE TABLE IF NOT EXISTS kimc_FileLinkTypes (Id INTEGER PRIMARY KEY, Name TEXT);
CREATE TABLE IF NOT EXISTS koge_FileTypes (Id INTEGER PRIMARY KEY, Name TEXT);
CREATE TABLE IF NOT EXISTS pl_Regions (Id INTEGER PRIMARY KEY, Name TEXT);

-- Данные архива рассадки (новые Id)
CREATE TABLE IF NOT EXISTS kimc_Parallels (Id INTEGER PRIMARY KEY AUTOINCREMENT, Code INTEGER, Name TEXT, Uid TEXT);
CREATE TABLE IF NOT EXISTS koge_ActivationCodes (Id INTEGER PRIMARY KEY AUTOINCREMENT, Code TEXT);
CREATE TABLE IF NOT EXISTS pl_MSU (Id INTEGER PRIMARY KEY AUTOINCREMENT, RegionId INTEGER, Name TEXT);
CREATE TABLE IF NOT EXISTS pl_OO (Id INTEGER PRIMARY KEY AUTOINCREMENT, MsuId INTEGER, Name TEXT);
CREATE TABLE IF NOT EXISTS koge_PPE (Id INTEGER PRIMARY KEY AUTOINCREMENT, SchoolID INTEGER, Code INTEGER, Name TEXT);
CREATE TABLE IF NOT EXISTS koge_Auditoriums (Id INTEGER PRIMARY KEY AUTOINCREMENT, PPEID INTEGER, Code INTEGER, Name TEXT);
CREATE TABLE IF NOT EXISTS pl_UserInfo (Id INTEGER PRIMARY KEY AUTOINCREMENT, Login TEXT, Surname TEXT, Name TEXT, SecondName TEXT,
    DocumentTypeId INTEGER, DocumentSeries TEXT, DocumentNumber TEXT);
CREATE TABLE IF NOT EXISTS plc_SWorkerPositions (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT);
CREATE TABLE IF NOT EXISTS pl_StationWorkers (Id INTEGER PRIMARY KEY AUTOINCREMENT, OOId INTEGER, PositionId INTEGER, UserInfoId INTEGER);
CREATE TABLE IF NOT EXISTS main_Subjects (Id INTEGER PRIMARY KEY AUTOINCREMENT, Code INTEGER, Name TEXT);
CREATE TABLE IF NOT EXISTS main_SubjectExams (Id INTEGER PRIMARY KEY AUTOINCREMENT, Code INTEGER, Name TEXT, GroupId INTEGER, SubjectId INTEGER);
CREATE TABLE IF NOT EXISTS kim_HtmlXmlText (Id INTEGER PRIMARY KEY AUTOINCREMENT, ParentId INTEGER, NumberInGroup INTEGER, Html TEXT);
CREATE TABLE IF NOT EXISTS main_Test (Id INTEGER PRIMARY KEY AUTOINCREMENT, HtmlTextId INTEGER, Name TEXT, Description TEXT, Duration INTEGER);
CREATE TABLE IF NOT EXISTS main_SubjectTests (Id INTEGER PRIMARY KEY AUTOINCREMENT, HtmlTextId INTEGER, TestId INTEGER, SubjectExamsId INTEGER,
    ParallelId INTEGER, ExamDate TEXT, SubjectCode INTEGER);
CREATE TABLE IF NOT EXISTS sh_ExamDays (Id INTEGER PRIMARY KEY AUTOINCREMENT, SubjectTestId INTEGER, ExamDate TEXT, SubjectCode INTEGER);
CREATE TABLE IF NOT EXISTS sh_ExamDayPeriods (Id INTEGER PRIMARY KEY AUTOINCREMENT, ExamDayId INTEGER, ExamDate TEXT, SubjectCode INTEGER);
CREATE TABLE IF NOT EXISTS sh_ExamShedule (Id INTEGER PRIMARY KEY AUTOINCREMENT, ExamDayPeriodId INTEGER, Date TEXT, ExamDate TEXT, SubjectCode INTEGER);
-- Подготовленный экзамен. StatusId и StatusChanged ставит станция; активен тот, чей статус она ставила последним.
-- ParticipantExamPlaceId: посадочное место, за которым работает станция.
CREATE TABLE IF NOT EXISTS koge_PPEExams (Id INTEGER PRIMARY KEY AUTOINCREMENT, PPEID INTEGER, ExamSheduleID INTEGER, ActivationCodeID INTEGER,
    PpeExamGuid TEXT, CreatedDate TEXT, StatusId INTEGER, StatusChanged TEXT, ParticipantExamPlaceId INTEGER,
    ExamStarted TEXT, KimNumberFileId INTEGER, VoiceIsFirst INTEGER, FirstPartFinished INTEGER NOT NULL DEFAULT 0,
    ParticipantAbsent INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS pl_Classes (Id INTEGER PRIMARY KEY AUTOINCREMENT, OOBuildingId INTEGER, OOId INTEGER, ParallelId INTEGER, Name TEXT);
CREATE TABLE IF NOT EXISTS pl_Participants (Id INTEGER PRIMARY KEY, OOId INTEGER, ClassId INTEGER, IsOvz INTEGER);
CREATE TABLE IF NOT EXISTS pl_ParticipantTests (Id INTEGER PRIMARY KEY AUTOINCREMENT, ParticipantId INTEGER, SheduleId INTEGER, KimNumber TEXT);
CREATE TABLE IF NOT EXISTS koge_ParticipantsExamPlaces (Id INTEGER PRIMARY KEY AUTOINCREMENT, ParticipantPasswordID INTEGER, AuditoriumID INTEGER,
    PPEExamsID INTEGER, ParticipantTestID INTEGER, PlaceRowNum TEXT, PlaceColNum TEXT);
CREATE TABLE IF NOT EXISTS koge_WorkerOnExam (Id INTEGER PRIMARY KEY AUTOINCREMENT, WorkerPasswordID INTEGER, AuditoriumID INTEGER, PPEExamsID INTEGER,
    StationWorkerID INTEGER, SWorkerPositionID INTEGER);
CREATE TABLE IF NOT EXISTS kim_DocumentList (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT);
CREATE TABLE IF NOT EXISTS StateMachine (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT);
CREATE TABLE IF NOT EXISTS State (Id INTEGER PRIMARY KEY AUTOINCREMENT, MachineId INTEGER, Name TEXT);

-- Файлы: КИМ, файлы заданий спецификации, загруженные файлы
CREATE TABLE IF NOT EXISTS kim_Files (Id INTEGER PRIMARY KEY AUTOINCREMENT, FileName TEXT, MimeType TEXT, FileSize INTEGER, LinkTypeId INTEGER,
    Checksum TEXT, CreateDate TEXT, Data BLOB, HtmlTextId INTEGER);
CREATE TABLE IF NOT EXISTS koge_ExamFiles (ExamID INTEGER, FileID INTEGER, FileType INTEGER);

-- Учётные записи
CREATE TABLE IF NOT EXISTS AspNetUsers (Id TEXT PRIMARY KEY, FirstName TEXT, LastName TEXT, UserName TEXT NOT NULL UNIQUE, PasswordHash TEXT,
    SecurityStamp TEXT, PhoneNumber TEXT, EmailConfirmed INTEGER NOT NULL DEFAULT 0, Email TEXT, LockoutEnabled INTEGER NOT NULL DEFAULT 1,
    LockoutEnd TEXT, AccessFailedCount INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS AspNetRoles (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL UNIQUE);
CREATE TABLE IF NOT EXISTS AspNetUserRoles (UserId TEXT NOT NULL, RoleId INTEGER NOT NULL, PRIMARY KEY (UserId, RoleId));

-- Спецификации (по дате экзамена и предмету): варианты, их задания, настройки теста. Id из спецификации.
CREATE TABLE IF NOT EXISTS koge_Specifications (Id INTEGER PRIMARY KEY AUTOINCREMENT, ExamDate TEXT, SubjectCode INTEGER, LoadDate TEXT);
CREATE TABLE IF NOT EXISTS kim_Variants (Id INTEGER PRIMARY KEY, SubjectCode INTEGER, ExamDate TEXT, Name TEXT);
CREATE TABLE IF NOT EXISTS kim_VariantTasks (Id INTEGER PRIMARY KEY, VariantId INTEGER, Number INTEGER, HtmlTextId INTEGER, TaskTypeCode INTEGER,
    IsVoice INTEGER NOT NULL DEFAULT 0, IsFile INTEGER NOT NULL DEFAULT 0, TaskGroupId INTEGER, NumberInGroup INTEGER, KeyText TEXT, MaxMark INTEGER);
CREATE TABLE IF NOT EXISTS main_TestSettings (SubjectCode INTEGER, ExamDate TEXT, Duration INTEGER, AudioDuration INTEGER,
    UsesKeyboard INTEGER NOT NULL DEFAULT 0, PRIMARY KEY (SubjectCode, ExamDate));

-- Работа участника. Status: 1 идёт, 2 на паузе, 10 завершена участником, 11 завершена по времени, 12 участник не явился.
-- Duration: минуты сверх длительности теста (ОВЗ), за вычетом опоздания к началу экзамена.
CREATE TABLE IF NOT EXISTS ExamWorks (Id INTEGER PRIMARY KEY AUTOINCREMENT, PreparedExamId INTEGER, ParticipantId INTEGER,
    ParticipantTestId INTEGER, VariantId INTEGER, Login TEXT, Status INTEGER NOT NULL, Created TEXT, Finished TEXT,
    Duration INTEGER NOT NULL DEFAULT 0, UseBlanks INTEGER, ComplectName TEXT, CheckSum TEXT, LocalTimerValue INTEGER,
    BlanksConfirmed INTEGER NOT NULL DEFAULT 0, NoLabComplectConfirmed INTEGER NOT NULL DEFAULT 0,
    IsVoicePartDismissed INTEGER NOT NULL DEFAULT 0, RemovedFromExam INTEGER);
-- Ответ на задание варианта; строки создаются вместе с работой. Status 1: голосовой ответ принят.
CREATE TABLE IF NOT EXISTS ExamWorkAnswers (Id INTEGER PRIMARY KEY AUTOINCREMENT, ExamWorkId INTEGER, VariantTaskId INTEGER,
    Answer TEXT, FileId INTEGER, Changed TEXT, Status INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS ExamWorkBlanks (Id INTEGER PRIMARY KEY AUTOINCREMENT, ExamWorkId INTEGER, BlankTypeId INTEGER NOT NULL DEFAULT 1,
    BlankNumber TEXT NOT NULL UNIQUE, FileId INTEGER);
-- Оставшееся время работы; задание ExamDurationJob уменьшает его у идущих работ
CREATE TABLE IF NOT EXISTS ExamDurations (ExamWorkId INTEGER PRIMARY KEY, RemainingSeconds INTEGER NOT NULL);

CREATE TABLE IF NOT EXISTS koge_Corrections (Id INTEGER PRIMARY KEY AUTOINCREMENT, PreparedExamId INTEGER, Surname TEXT, Name TEXT,
    SecondName TEXT, DocumentSeries TEXT, DocumentNumber TEXT, Created TEXT);
CREATE TABLE IF NOT EXISTS Maps (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Description TEXT, Data TEXT);
CREATE TABLE IF NOT EXISTS SystemLog (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserId INTEGER, Message TEXT, Created TEXT);

-- Системная учётная запись станции (без пароля: войти под ней нельзя)
INSERT OR IGNORE INTO AspNetUsers (Id, UserName, EmailConfirmed, LockoutEnabled, AccessFailedCount)
VALUES ('00000000-0000-0000-0000-000000000001', 'selvotor', 0, 1, 0);
