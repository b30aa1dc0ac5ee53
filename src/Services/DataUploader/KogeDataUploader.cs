/*
 * Loads a seating archive and a KIM archive, both supplied as password-protected zip entries, into
 * the database through KogeDataUploadDal. GetList deserializes each XML entry into a list of DTOs,
 * and rows are inserted in dependency order. For each insert, the id the DAL returns is stored in
 * a per-table dictionary keyed by the archive id, so later tables can rewrite their foreign keys
 * to database ids. The Upload methods therefore share instance state and must run in the order
 * UploadParticipantsPlaces calls them. Public work runs inside _db.InTransaction, with the DAL
 * bound to that transaction.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using WELSAREX.Dal.SelfHosted.Repositories;
using System.IO;
using WELSAREX.Dal.SelfHosted.Models.KogeDto;
using Ionic.Zip;
using System.Xml.Linq;
using WELSAREX.Dal.SelfHosted.Helpers;
using WELSAREX.Dal.SelfHosted.Configuration;

namespace WELSAREX.Web.SelfHosted.Services.DataUploader
{
    public class KogeDataUploader : IKogeDataUploader, IDisposable
    {
        bool _disposed;
        /// <summary>
        /// Entries of the opened archive. Lookups compare FileName with ==, which is an exact,
        /// case-sensitive match.
        /// </summary>
        ICollection<ZipEntry> _entries;
        /// <summary>
        /// Each public method calls SetTransaction on this object before any other DAL call, so its
        /// inserts and deletes share the current transaction.
        /// </summary>
        KogeDataUploadDal _kogeDataUploadDal;        
        readonly IDatabase _db;

        /// <summary>
        /// Each dictionary maps an Id read from the archive XML to the id the DAL returned when
        /// that row was inserted. For example, if pl_OO row 5 is stored as 812, later rows with
        /// OOId 5 are rewritten to 812. Looking up an id that was never inserted throws
        /// KeyNotFoundException, and a repeated archive Id throws on Add. Because nothing here is
        /// ever cleared, one instance supports a single run of UploadParticipantsPlaces.
        /// </summary>
        private Dictionary<int, int> _ooIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _parallelIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _userInfoIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _sWorkerPositionsIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _mainSubjectsIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _mainSubjectExamsIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _kimHtmlXmlTextIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _mainTestIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _plClassesIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _plParticipantsIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _entityStateIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _kimDocumentListIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _kimFilesIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _kimDocumentsIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _kimSpecificationIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _kimSpecificationMaterialsIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _mainSubjectTestsIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _shExamSheduleIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _kogeActivationCodesIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _kogePPEExamsIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _kogePPEIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _kogeAuditoriumsIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _plParticipantsTestsIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> _plStationWorkersIdDictionary = new Dictionary<int, int>();

        /// <summary>
        /// Only stores its arguments; nothing is read from the archive until a method runs.
        /// </summary>
        public KogeDataUploader(
            IDatabase db,
            KogeDataUploadDal dal,
            ICollection<ZipEntry> entries)
        {
            _db = db;
            _kogeDataUploadDal = dal;
            this._entries = entries;
        }

        /// <summary>
        /// After Dispose, every field the upload methods use is null, so any further call fails
        /// with NullReferenceException. The _disposed flag makes repeated Dispose calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _entries = null;
                _disposed = true;

                _ooIdDictionary = null;
                _parallelIdDictionary = null;
                _userInfoIdDictionary = null;
                _sWorkerPositionsIdDictionary = null;
                _mainSubjectsIdDictionary = null;
                _mainSubjectExamsIdDictionary = null;
                _kimHtmlXmlTextIdDictionary = null;
                _mainTestIdDictionary = null;
                _plClassesIdDictionary = null;
                _plParticipantsIdDictionary = null;
                _entityStateIdDictionary = null;
                _kimDocumentListIdDictionary = null;
                _kimFilesIdDictionary = null;
                _kimDocumentsIdDictionary = null;
                _kimSpecificationIdDictionary = null;
                _kimSpecificationMaterialsIdDictionary = null;
                _mainSubjectTestsIdDictionary = null;
                _shExamSheduleIdDictionary = null;
                _kogeActivationCodesIdDictionary = null;
                _kogePPEExamsIdDictionary = null;
                _kogePPEIdDictionary = null;
                _kogeAuditoriumsIdDictionary = null;
                _plParticipantsTestsIdDictionary = null;
                _plStationWorkersIdDictionary = null;

                _kogeDataUploadDal = null;
                MemoryHelper.TrimUnmanagedMemory();
            }
        }

        public void Reload()
        {
        }

        /// <summary>
        /// Rejects a seating archive whose first schedule date already has a loaded specification,
        /// according to the DAL check. Only the first sh_ExamShedule row's date is tested, and an
        /// empty schedule list makes First throw InvalidOperationException.
        /// </summary>
        public void ExamAlreayLoadedCheck()
        {
            _db.InTransaction((con, tx) =>
                    {
                        _kogeDataUploadDal.SetTransaction(tx);

                        var examShedule = (List<sh_ExamShedule>)GetList(typeof(List<sh_ExamShedule>), "sh_ExamShedule.xml");
                        var specExits = _kogeDataUploadDal.SpecificationAlreadyLoaded(examShedule.First().Date);
                        if (specExits)
                        {
                            throw new ApplicationException("Повторная загрузка файла с рассадкой на ту же дату, на которую загружен файл пароля к КИМ, запрещена");
                        }
                    });

        }

        /// <summary>
        /// Runs the whole seating import in one transaction. The call order below is a dependency
        /// order, because each step reads id dictionaries filled by earlier steps. For example,
        /// UploadPl_UserInfo must precede both UploadPlc_StationWorkers and UploadPlParticipants.
        /// </summary>
        public void UploadParticipantsPlaces()
        {
            try
            {
                _db.InTransaction((con, tx) =>
                {
                    _kogeDataUploadDal.SetTransaction(tx);              

                    var examShedule = (List<sh_ExamShedule>)GetList(typeof(List<sh_ExamShedule>), "sh_ExamShedule.xml");
                    // With an empty schedule list, FirstOrDefault yields null and the next line
                    // throws NullReferenceException, which the catch below wraps like any other
                    // error.
                    var examShedulePast = examShedule.FirstOrDefault();
                    var currDate = examShedulePast.Date;
                    // This DAL call for the first schedule date runs before any insert, so
                    // whatever it removes cannot include rows from this import.
                    _kogeDataUploadDal.DeletePreviousPlannedOnDate(currDate);

                    // Document types and PPE exam statuses are inserted without keeping ids.
                    // UploadKimc_Parallels fills _parallelIdDictionary, which classes and subject
                    // tests need later.
                    UploadKoge_DocumentTypes();
                    Uploadkoge_PPEExamStatuses();
                    UploadKimc_Parallels();

                    // File link types and file types keep no id mapping. The next two steps fill
                    // the activation code, OO, PPE and auditorium maps that most later steps read.
                    Uploadkimc_FileLinkTypes();
                    UploadKoge_FileTypes();
                    UploadKoge_ActivationCodes();
                    UploadKoge_PPEAndAuditoriums();

                    // User info goes first because station workers and participants both map their
                    // user ids through _userInfoIdDictionary.
                    UploadPl_UserInfo();
                    UploadPlc_StationWorkers();

                    // UploadKoge_PPEExams also inserts subjects, tests and the schedule.
                    // UploadPl_ParticipantTests needs those schedule ids together with the
                    // participant ids from UploadPlParticipants.
                    UploadKoge_PPEExams();
                    UploadPlParticipants();

                    UploadPl_ParticipantTests();

                    // These two steps read the participant test, PPE exam, auditorium, activation
                    // code, station worker and position maps, so they must stay at the end.
                    UploadKoge_ParticipantsExamPlaces();
                    UploadKoge_WorkerOnExam();

                    // Runs after all user info, workers and participants are inserted, inside the
                    // same transaction.
                    _kogeDataUploadDal.GenerateUserLogins();
                });
            }
            catch (Exception e)
            {
                // Only the original exception's message text is kept; its type and stack trace are
                // not carried into the ApplicationException.
                throw new ApplicationException("Ошибка при загрузке данных в БД: " + e.Message);
            }
        }

        /// <summary>
        /// Stores a KIM archive for PPE exam examId. It first removes KIM files attached to the
        /// prepared exam, then checks metadata.xml's subject code and exam date against the
        /// database, and finally inserts kim.zip and links it to examId. Any mismatch throws
        /// ArgumentException with an HTML-formatted message, so no later step runs.
        /// </summary>
        public void UploadKimFile(int examId)
        {
            _db.InTransaction((con, tx) =>
            {
                _kogeDataUploadDal.SetTransaction(tx);

                //получаем KimFileWithoutData Id для текущего ExamId. Если есть, удаляем все kim из таблиц
                //по айдишнику kim файла

                var kimFileWithoutData = _kogeDataUploadDal.GetKimFileWithoutDataForPreparedExam();
                // When no earlier KIM file exists, nothing is deleted.
                if (kimFileWithoutData != null)
                    _kogeDataUploadDal.DeleteKogeExamFilesAndKimFilesByExamId(kimFileWithoutData.Id);

                int currentSubjectCode = _kogeDataUploadDal.GetSubjectCodeByPPEExamId(examId);

                var preparedExamDate = _kogeDataUploadDal.GetPreparedExamDate();
                // metadata.xml is required, whereas kim.zip below is optional.
                var kimFileEntry = _entries.FirstOrDefault(x => x.FileName == "metadata.xml");

                if (kimFileEntry == null)
                    throw new ApplicationException("Загружен некорректный файл КИМ. Не найден файл метаданных");

                string md5KimChecksum = string.Empty;

                using (MemoryStream ms = new MemoryStream())
                {
                    // Extraction leaves the stream positioned at its end, so the Seek back to 0 is
                    // needed; without it, ReadFully would copy nothing.
                    kimFileEntry.ExtractWithPassword(ms, "ZIP_ARCHIVE_PASSWORD");
                    ms.Seek(0, SeekOrigin.Begin);

                    byte[] kimFileData = ReadFully(ms);

                    using (MemoryStream metadataStream = new MemoryStream(kimFileData))
                    {
                        kimFileData = null;
                        XDocument kimFileXml = XDocument.Load(metadataStream);

                        // The null-conditional reads turn a missing element into null instead of
                        // an exception. A missing KimMd5 is stored as a null Checksum, a missing
                        // SubjectCode fails the parse below, and a missing ExamDate fails the date
                        // parse.
                        md5KimChecksum = kimFileXml.Root.Element("KimMd5")?.Value;
                        var kimLoadDate = kimFileXml.Root.Element("KimLoadDate")?.Value;
                        var currentExamDate = kimFileXml.Root.Element("ExamDate")?.Value;
                        var kimFileExamSubjectCodeString = kimFileXml.Root.Element("SubjectCode")?.Value;

                        kimFileXml = null;

                        var subjCodes = _kogeDataUploadDal.GetAllSubjectCodes();
                        // First throws InvalidOperationException when the exam's subject code is
                        // not among the codes returned by GetAllSubjectCodes.
                        var currentSubjectName = subjCodes.First(x => x.Id == currentSubjectCode).Name;

                        // Fails when SubjectCode is absent, not an integer, or different from the
                        // exam's code. For example, archive "5" against exam subject 2 reports 5
                        // with subject 5's name beside 2 and its name. When parsing fails,
                        // subjectCodeInt is 0, and the raw string stands in for the name if no
                        // subject has id 0.
                        if (!(int.TryParse(kimFileExamSubjectCodeString, out int subjectCodeInt)
                            && subjectCodeInt == currentSubjectCode))
                        {
                            var kimFileSubjectName = subjCodes.FirstOrDefault(x => x.Id == subjectCodeInt)?.Name;
                            kimFileSubjectName = kimFileSubjectName == null ? kimFileExamSubjectCodeString : kimFileSubjectName;

                            throw new ArgumentException($"Предмет из архива: <b>{subjectCodeInt} - {kimFileSubjectName}</b>" +
                                $" | Необходимый предмет: <b>{currentSubjectCode} - {currentSubjectName}</b>");
                        }

                        // The prepared date is formatted to whole seconds and reparsed with
                        // AssumeUniversal, the same style used for the archive date below. Both
                        // sides therefore get the same conversion, and fractional seconds are
                        // dropped. For example, a stored 09:00:00.4 compares as 09:00:00 against
                        // an archive value ending T09:00:00Z.
                        preparedExamDate = DateTime.ParseExact(preparedExamDate.ToString("yyyy-MM-dd HH:mm:ss"), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.AssumeUniversal);

                        // The archive value must match yyyy-MM-ddTHH:mm:ssZ exactly. A value with
                        // fractional seconds or an offset such as +03:00 fails to parse and
                        // reaches the else branch, which reports the raw string.
                        if (DateTime.TryParseExact(currentExamDate, "yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.AssumeUniversal, out DateTime currentExamDateParsed))
                        {
                            if (currentExamDateParsed != preparedExamDate)
                                throw new ArgumentException($"Дата экзамена из архива: <b>{currentExamDateParsed:dd.MM.yyyy}</b>" +
                                    $" | Необходимая дата: <b>{preparedExamDate:dd.MM.yyyy}</b>");
                        }
                        else
                        {
                            throw new ArgumentException($"Дата экзамена из архива: <b>{currentExamDate}</b>" +
                                $" | Необходимая дата: <b>{preparedExamDate:dd.MM.yyyy}</b>");
                        }
                    }
                }

                // Without a kim.zip entry, the method ends after deleting the old KIM file and
                // checking the metadata, and stores nothing.
                var entryKimZip = _entries.FirstOrDefault(x => x.FileName == "kim.zip");

                if (entryKimZip != null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        entryKimZip.ExtractWithPassword(ms, "ZIP_ARCHIVE_PASSWORD");
                        ms.Seek(0, SeekOrigin.Begin);
                        byte[] kimFileData = ReadFully(ms);

                        // Checksum is the KimMd5 value from metadata.xml; no hash is computed
                        // here. FileName is always kim.zip, because the entry was matched by that
                        // exact name.
                        var kimFile = new kim_Files
                        {
                            FileName = entryKimZip.FileName,
                            CreateDate = DateTime.Now,
                            Checksum = md5KimChecksum,
                            Data = kimFileData,
                            FileSize = kimFileData.Length,
                            LinkTypeId = 17, //KIM
                            MimeType = "application/zip"
                        };

                        // The returned file id is what links the stored archive to examId through
                        // the koge_ExamFiles row below.
                        var kimFileId = _kogeDataUploadDal.UploadKimFiles(kimFile, tx);

                        var kimForExamStatus = new koge_ExamFiles
                        {
                            ExamID = examId,
                            FileID = kimFileId,
                            FileType = 1 //KIM
                        };

                        _kogeDataUploadDal.UploadKogeExamFiles(kimForExamStatus);

                        kimFileData = null;
                        kimFile.Data = null;
                        kimFile = null;
                    }
                }
            });
        }

        /// <summary>
        /// Copies input from its current position into a new array; callers seek to 0 first.
        /// </summary>
        private byte[] ReadFully(Stream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Inserts worker assignments with every foreign key rewritten to database ids. Password
        /// and auditorium are rewritten only when present; PPE exam, station worker and position
        /// are always rewritten, so each of those must have been inserted earlier in this run.
        /// </summary>
        private void UploadKoge_WorkerOnExam()
        {
            var wexam = (List<koge_WorkerOnExam>)GetList(typeof(List<koge_WorkerOnExam>), "koge_WorkerOnExam.xml");

            foreach (var item in wexam)
            {
                if (item.WorkerPasswordID.HasValue)
                {
                    item.WorkerPasswordID = _kogeActivationCodesIdDictionary[item.WorkerPasswordID.Value];
                }

                if (item.AuditoriumID.HasValue)
                {
                    item.AuditoriumID = _kogeAuditoriumsIdDictionary[item.AuditoriumID.Value];
                }

                item.PPEExamsID = _kogePPEExamsIdDictionary[item.PPEExamsID];

                item.StationWorkerID = _plStationWorkersIdDictionary[item.StationWorkerID];

                item.SWorkerPositionID = _sWorkerPositionsIdDictionary[item.SWorkerPositionID];

                _kogeDataUploadDal.UploadKogeWorkerOnExam(item);
            }
        }

        /// <summary>
        /// Participant places follow the same rule: auditorium, PPE exam and participant test must
        /// already be mapped, while the password is remapped only when present.
        /// </summary>
        private void UploadKoge_ParticipantsExamPlaces()
        {
            var ppePlaces = (List<koge_ParticipantsExamPlaces>)GetList(typeof(List<koge_ParticipantsExamPlaces>), "koge_ParticipantsExamPlaces.xml");

            foreach (var item in ppePlaces)
            {
                if (item.ParticipantPasswordID.HasValue)
                {
                    item.ParticipantPasswordID = _kogeActivationCodesIdDictionary[item.ParticipantPasswordID.Value];
                }

                item.AuditoriumID = _kogeAuditoriumsIdDictionary[item.AuditoriumID];

                item.PPEExamsID = _kogePPEExamsIdDictionary[item.PPEExamsID];

                item.ParticipantTestID = _plParticipantsTestsIdDictionary[item.ParticipantTestID];

                _kogeDataUploadDal.UploadKogeParticipantsExamPlaces(item);
            }
        }

        private void UploadPl_ParticipantTests()
        {
            var pTests = (List<pl_ParticipantTests>)GetList(typeof(List<pl_ParticipantTests>), "pl_ParticipantTests.xml");

            foreach (var pTest in pTests)
            {
                // Participant and schedule ids must already be mapped by UploadPlParticipants and
                // UploadKoge_PPEExams.
                pTest.ParticipantId = _plParticipantsIdDictionary[pTest.ParticipantId];

                pTest.SheduleId = _shExamSheduleIdDictionary[pTest.SheduleId];

                // An empty KimNumber is derived by KimHelper from pTest.Id, which at this point is
                // still the archive id, not the database id.
                if (string.IsNullOrEmpty(pTest.KimNumber))
                    pTest.KimNumber = KimHelper.GetKimNumberById(pTest.Id);

                var participantTestId = _kogeDataUploadDal.UploadPlParticipantTests(pTest);

                // Keyed by the archive Id, which this method never overwrites.
                _plParticipantsTestsIdDictionary.Add(pTest.Id, participantTestId);

            }
        }

        private void UploadKoge_DocumentTypes()
        {
            // The entry name must match exactly. Rows are inserted as read, and no id mapping is
            // kept.
            var kogeDocTypes = (List<koge_DocumentTypes>)GetList(typeof(List<koge_DocumentTypes>), "koge_DocumentTypes_2_4.xml");

            foreach (var kogeDocType in kogeDocTypes)
            {
                _kogeDataUploadDal.UploadKogeDocumentTypes(kogeDocType);
            }
        }

        private void UploadKoge_FileTypes()
        {
            // Inserted as read; nothing later looks up file type ids.
            var kogeFileTypes = (List<koge_FileTypes>)GetList(typeof(List<koge_FileTypes>), "koge_FileTypes.xml");

            foreach (var kogeFileType in kogeFileTypes)
            {
                _kogeDataUploadDal.UploadKogeFileTypes(kogeFileType);
            }
        }

        private void Uploadkimc_FileLinkTypes()
        {
            // Inserted as read; no id mapping is kept.
            var kimcFileLinkTypes = (List<kimc_FileLinkTypes>)GetList(typeof(List<kimc_FileLinkTypes>), "kimc_FileLinkTypes.xml");

            foreach (var kimcFileLinkType in kimcFileLinkTypes)
            {
                _kogeDataUploadDal.UploadKimcFileLinkTypes(kimcFileLinkType);
            }
        }

        private void UploadKimc_Parallels()
        {
            // Parallel ids are kept because classes and subject tests refer to them.
            var parallels = (List<kimc_Parallels>)GetList(typeof(List<kimc_Parallels>), "kimc_Parallels.xml");

            foreach (var parallel in parallels)
            {
                var parallelId = _kogeDataUploadDal.UploadKimcParallels(parallel);
                _parallelIdDictionary.Add(parallel.Id, parallelId);
            }
        }

        private void Uploadkoge_PPEExamStatuses()
        {
            // Inserted as read; no id mapping is kept.
            var examStatuses = (List<koge_PPEExamStatuses>)GetList(typeof(List<koge_PPEExamStatuses>),
                "koge_PPEExamStatuses.xml");

            foreach (var examStatus in examStatuses)
            {
                _kogeDataUploadDal.UploadKogePPEExamStatuses(examStatus);
            }
        }

        private void UploadKoge_ActivationCodes()
        {
            // This map is consumed by PPE exams, participant exam places and worker assignments,
            // and each of them remaps only non-null codes.
            var activationCodes = (List<koge_ActivationCodes>)GetList(typeof(List<koge_ActivationCodes>), "koge_ActivationCodes.xml");

            foreach (var activationCode in activationCodes)
            {
                var activationCodesId = _kogeDataUploadDal.UploadKogeActivationCodes(activationCode);
                _kogeActivationCodesIdDictionary.Add(activationCode.Id, activationCodesId);
            }
        }


        private void UploadKim_DocumentList()
        {
            var kimDocumentList = (List<kim_DocumentList>)GetList(typeof(List<kim_DocumentList>), "kim_DocumentList.xml");

            foreach (var item in kimDocumentList)
            {
                var id = _kogeDataUploadDal.UploadKimDocumentList(item);
                _kimDocumentListIdDictionary.Add(item.Id, id);
            }
        }

        private void UploadPlParticipants()
        {
            // Classes are inserted first because every participant's ClassId is remapped through
            // _plClassesIdDictionary.
            UploadPlClasses();

            var participants = (List<pl_Participants>)GetList(typeof(List<pl_Participants>), "pl_Participants.xml");

            foreach (var participant in participants)
            {
                participant.OOId = _ooIdDictionary[participant.OOId];

                participant.ClassId = _plClassesIdDictionary[participant.ClassId];

                // The archive id is saved before Id is overwritten, because the dictionary key
                // must be the archive value.
                int currentId = participant.Id;

                // A participant's row id is the database id of its user info row. Every
                // participant therefore needs a pl_UserInfo row with the same archive Id, or this
                // lookup throws KeyNotFoundException.
                participant.Id = _userInfoIdDictionary[participant.Id];

                _kogeDataUploadDal.UploadPlParticipants(participant);

                _plParticipantsIdDictionary.Add(currentId, participant.Id);
            }
        }

        private void UploadPlClasses()
        {
            var classes = (List<pl_Classes>)GetList(typeof(List<pl_Classes>), "pl_Classes.xml");

            foreach (var @class in classes)
            {
                // Every class is inserted with no building link, whatever the archive holds.
                @class.OOBuildingId = null;

                @class.OOId = _ooIdDictionary[@class.OOId];

                @class.ParallelId = _parallelIdDictionary[@class.ParallelId];

                var retVal = _kogeDataUploadDal.UploadPlClasses(@class);
                _plClassesIdDictionary.Add(@class.Id, retVal);
            }
        }

        /// <summary>
        /// Builds the subject, test and schedule chain in dependency order: subjects, then subject
        /// exams, HTML texts, tests, subject tests and the schedule. Planning on the first schedule date is
        /// then deleted before PPE exams are inserted.
        /// </summary>
        private void UploadKoge_PPEExams()
        {

            UploadMain_Subjects();
            UploadMain_SubjectExams();
            UploadKim_HtmlXmlText();
            UploadMain_Test();
            UploadMain_SubjectTests();
            // UploadSh_ExamShedule returns the first schedule row's date, and the DAL delete for
            // that date runs before any PPE exam is inserted.
            var sheduledOn = UploadSh_ExamShedule();
            _kogeDataUploadDal.DeletePlanningOnDate(sheduledOn);

            var ppeExams = (List<koge_PPEExams>)GetList(typeof(List<koge_PPEExams>), "koge_PPEExams.xml");

            foreach (var item in ppeExams)
            {
                // Only the single PPE inserted by UploadKoge_PPEAndAuditoriums is in this map, so
                // a PPE exam for any other PPE id throws KeyNotFoundException.
                item.PPEID = _kogePPEIdDictionary[item.PPEID];
                // CreatedDate is set to local time at insert; any value from the archive is
                // replaced.
                item.CreatedDate = DateTime.Now;

                item.ExamSheduleID = _shExamSheduleIdDictionary[item.ExamSheduleID];

                if (item.ActivationCodeID.HasValue)
                {
                    item.ActivationCodeID = _kogeActivationCodesIdDictionary[item.ActivationCodeID.Value];
                }

                var currentExamId = _kogeDataUploadDal.UploadKogePPEExam(item);
                _kogePPEExamsIdDictionary.Add(item.Id, currentExamId);
            }
        }

        /// <summary>
        /// Each GetList call deserializes a fresh copy, so these lists still hold archive ids even
        /// though UploadSh_ExamDays and UploadSh_ExamDayPeriods rewrite fields on their own copies.
        /// The checks below therefore compare archive ids with archive ids.
        /// </summary>
        private DateTime UploadSh_ExamShedule()
        {
            var mSubjectExams = (List<main_SubjectExams>)GetList(typeof(List<main_SubjectExams>), "main_SubjectExams.xml");
            var mSubjectTests = (List<main_SubjectTests>)GetList(typeof(List<main_SubjectTests>), "main_SubjectTests.xml");

            var shExamDays = (List<sh_ExamDays>)GetList(typeof(List<sh_ExamDays>), "sh_ExamDays.xml");
            var shExamDayPeriods = (List<sh_ExamDayPeriods>)GetList(typeof(List<sh_ExamDayPeriods>), "sh_ExamDayPeriods.xml");

            // Days go in before periods, since periods map their ExamDayId through the returned
            // day dictionary.
            var examDaysIdDictionary = UploadSh_ExamDays();
            var examDayPeriodsIdDictionary = UploadSh_ExamDayPeriods(examDaysIdDictionary);

            var examShedule = (List<sh_ExamShedule>)GetList(typeof(List<sh_ExamShedule>), "sh_ExamShedule.xml");

            foreach (var examSheduleItem in examShedule)
            {
                // Walks from schedule to period to day to subject test to subject exam, using
                // archive ids, to find the subject exam Code passed with the insert. Any broken
                // link throws ArgumentException naming the row.
                var examDayPeriod = shExamDayPeriods.FirstOrDefault(x => x.Id == examSheduleItem.ExamDayPeriodId);
                if (examDayPeriod == null)
                    throw new ArgumentException($"Некорректная рассадка: не удалось найти период для расписания {examSheduleItem.Id}");

                var examDay = shExamDays.FirstOrDefault(x => x.Id == examDayPeriod.ExamDayId);
                if (examDay == null)
                    throw new ArgumentException($"Некорректная рассадка: не удалось найти день для периода {examDayPeriod.Id}");

                // Remapped only after the period lookup above, which needs the archive value.
                examSheduleItem.ExamDayPeriodId = examDayPeriodsIdDictionary[examSheduleItem.ExamDayPeriodId];

                var subjectExamsId = mSubjectTests.FirstOrDefault(x => x.Id == examDay.SubjectTestId)?.SubjectExamsId;
                if (!subjectExamsId.HasValue)
                    throw new ArgumentException($"Некорректная рассадка: не удалось найти предмет для дня {examDay.Id}");

                var msubjectExam = mSubjectExams.FirstOrDefault(x => x.Id == subjectExamsId);
                if (msubjectExam == null)
                    throw new ArgumentException($"Некорректная рассадка: не удалось найти subjectExam {subjectExamsId}");

                var examSheduleId = _kogeDataUploadDal.UploadShExamShedule(examSheduleItem, examSheduleItem.Date, msubjectExam.Code);

                _shExamSheduleIdDictionary.Add(examSheduleItem.Id, examSheduleId);
            }

            // An empty schedule file makes First throw InvalidOperationException here.
            return examShedule.First().Date;
        }

        /// <summary>
        /// Inserts each period with the date of the first schedule row that references it and the
        /// Code of its subject exam. A period that no schedule row references throws
        /// ArgumentException.
        /// </summary>
        private Dictionary<int, int> UploadSh_ExamDayPeriods(Dictionary<int, int> examDaysIdDictionary)
        {
            var examShedule = (List<sh_ExamShedule>)GetList(typeof(List<sh_ExamShedule>), "sh_ExamShedule.xml");
            var mSubjectExams = (List<main_SubjectExams>)GetList(typeof(List<main_SubjectExams>), "main_SubjectExams.xml");
            var mSubjectTests = (List<main_SubjectTests>)GetList(typeof(List<main_SubjectTests>), "main_SubjectTests.xml");
            var shExamDays = (List<sh_ExamDays>)GetList(typeof(List<sh_ExamDays>), "sh_ExamDays.xml");
            var retVal = new Dictionary<int, int>();

            var shExamDayPeriods = (List<sh_ExamDayPeriods>)GetList(typeof(List<sh_ExamDayPeriods>), "sh_ExamDayPeriods.xml");

            foreach (var examDayPeriod in shExamDayPeriods)
            {
                var correspondingExamDay = shExamDays.FirstOrDefault(x => x.Id == examDayPeriod.ExamDayId);

                if (correspondingExamDay == null)
                    throw new ArgumentException($"Некорректная рассадка: не удалось найти день для периода {examDayPeriod.Id}");

                var subjectExamsId = mSubjectTests.FirstOrDefault(x => x.Id == correspondingExamDay.SubjectTestId)?.SubjectExamsId;

                if (!subjectExamsId.HasValue)
                    throw new ArgumentException($"Некорректная рассадка: не удалось найти предмет для дня {correspondingExamDay.Id}");

                var msubjectExam = mSubjectExams.FirstOrDefault(x => x.Id == subjectExamsId);

                if (msubjectExam == null)
                    throw new ArgumentException($"Некорректная рассадка: не удалось найти subjectExam {subjectExamsId}");

                var date = examShedule.FirstOrDefault(x => x.ExamDayPeriodId == examDayPeriod.Id)?.Date;

                if (!date.HasValue)
                    throw new ArgumentException($"Некорректная рассадка: не удалось найти расписание для дня {correspondingExamDay.Id}");

                // Remapped only after the checks, since shExamDays and examShedule are searched by
                // archive ids.
                examDayPeriod.ExamDayId = examDaysIdDictionary[examDayPeriod.ExamDayId];

                var examDayPeriodId = _kogeDataUploadDal.UploadShExamDayPeriods(examDayPeriod, date.Value, msubjectExam.Code);
                retVal.Add(examDayPeriod.Id, examDayPeriodId);
            }

            return retVal;
        }

        /// <summary>
        /// Inserts each exam day with the Code of its subject exam and the date of the first
        /// schedule row whose period belongs to that day.
        /// </summary>
        private Dictionary<int, int> UploadSh_ExamDays()
        {
            var examShedule = (List<sh_ExamShedule>)GetList(typeof(List<sh_ExamShedule>), "sh_ExamShedule.xml");
            var mSubjectExams = (List<main_SubjectExams>)GetList(typeof(List<main_SubjectExams>), "main_SubjectExams.xml");
            var mSubjectTests = (List<main_SubjectTests>)GetList(typeof(List<main_SubjectTests>), "main_SubjectTests.xml");
            var retVal = new Dictionary<int, int>();

            var shExamDays = (List<sh_ExamDays>)GetList(typeof(List<sh_ExamDays>), "sh_ExamDays.xml");
            var shExamDayPeriods = (List<sh_ExamDayPeriods>)GetList(typeof(List<sh_ExamDayPeriods>), "sh_ExamDayPeriods.xml");

            foreach (var examDay in shExamDays)
            {
                // This map lookup comes before the checks below, so an unknown SubjectTestId
                // throws KeyNotFoundException before the more specific messages can.
                var subjectTestId = _mainSubjectTestsIdDictionary[examDay.SubjectTestId];

                var subjectExamsId = mSubjectTests.FirstOrDefault(x => x.Id == examDay.SubjectTestId)?.SubjectExamsId;

                if (!subjectExamsId.HasValue)
                    throw new ArgumentException($"Некорректная рассадка: не удалось найти предмет для дня {examDay.Id}");

                var msubjectExam = mSubjectExams.FirstOrDefault(x => x.Id == subjectExamsId);

                if (msubjectExam == null)
                    throw new ArgumentException($"Некорректная рассадка: не удалось найти subjectExam {subjectExamsId}");

                // Example: for day 4 with periods 7 and 8, the first schedule row whose
                // ExamDayPeriodId is 7 or 8 supplies the date.
                var date = examShedule.FirstOrDefault(x => shExamDayPeriods.Any(p => p.Id == x.ExamDayPeriodId && p.ExamDayId == examDay.Id))?.Date;

                if (!date.HasValue)
                    throw new ArgumentException($"Некорректная рассадка: не удалось найти расписание для дня {examDay.Id}");

                // Set only after the mSubjectTests lookup, which still needs the archive
                // SubjectTestId.
                examDay.SubjectTestId = subjectTestId;

                var examDayId = _kogeDataUploadDal.UploadShExamDays(examDay, date.Value, msubjectExam.Code);

                retVal.Add(examDay.Id, examDayId);
            }

            return retVal;
        }

        private void UploadMain_SubjectTests()
        {
            // Every subject test is inserted with the same pair of values: the first schedule
            // row's date and the first subject exam's Code. If either file is empty, the value is
            // null and the insert line throws NullReferenceException for the first subject test.
            var examShedule = ((List<sh_ExamShedule>)GetList(typeof(List<sh_ExamShedule>), "sh_ExamShedule.xml")).FirstOrDefault();
            var mSubjectExams = ((List<main_SubjectExams>)GetList(typeof(List<main_SubjectExams>), "main_SubjectExams.xml")).FirstOrDefault();
            var mSubjectTests = (List<main_SubjectTests>)GetList(typeof(List<main_SubjectTests>), "main_SubjectTests.xml");

            foreach (var subjectTest in mSubjectTests)
            {
                if (subjectTest.HtmlTextId.HasValue)
                {
                    subjectTest.HtmlTextId = _kimHtmlXmlTextIdDictionary[subjectTest.HtmlTextId.Value];
                }

                // TestId and SubjectExamsId must already be mapped; HtmlTextId and ParallelId are
                // remapped only when present.
                subjectTest.TestId = _mainTestIdDictionary[subjectTest.TestId];

                subjectTest.SubjectExamsId = _mainSubjectExamsIdDictionary[subjectTest.SubjectExamsId];

                if (subjectTest.ParallelId.HasValue)
                {
                    subjectTest.ParallelId = _parallelIdDictionary[subjectTest.ParallelId.Value];
                }

                var mSubjectTestsId = _kogeDataUploadDal.UploadMainSubjectTests(subjectTest, examShedule.Date, mSubjectExams.Code);

                _mainSubjectTestsIdDictionary.Add(subjectTest.Id, mSubjectTestsId);
            }
        }

        private Dictionary<int, int> UploadState(Dictionary<int, int> stateMachineIdDictionary)
        {
            var retVal = new Dictionary<int, int>();
            var state = (List<State>)GetList(typeof(List<State>), "State.xml");

            foreach (var item in state)
            {
                item.MachineId = stateMachineIdDictionary[item.MachineId];
                var stateId = _kogeDataUploadDal.UploadState(item);

                retVal.Add(item.Id, stateId);
            }

            return retVal;
        }

        private Dictionary<int, int> UploadStateMachine()
        {
            var retVal = new Dictionary<int, int>();
            var stateMachine = (List<StateMachine>)GetList(typeof(List<StateMachine>), "StateMachine.xml");


            foreach (var item in stateMachine)
            {
                var stateMachineId = _kogeDataUploadDal.UploadStateMachine(item);

                retVal.Add(item.Id, stateMachineId);
            }

            return retVal;
        }

        private void UploadMain_Test()
        {
            // Tests refer to HTML texts, so UploadKim_HtmlXmlText must run first.
            var mTests = (List<main_Test>)GetList(typeof(List<main_Test>), "main_Test.xml");

            foreach (var test in mTests)
            {
                if (test.HtmlTextId.HasValue)
                {
                    test.HtmlTextId = _kimHtmlXmlTextIdDictionary[test.HtmlTextId.Value];
                }

                var mainTestId = _kogeDataUploadDal.UploadMainTest(test);
                _mainTestIdDictionary.Add(test.Id, mainTestId);
            }
        }

        private void UploadKim_HtmlXmlText()
        {

            var texts = (List<kim_HtmlXmlText>)GetList(typeof(List<kim_HtmlXmlText>), "kim_HtmlXmlText.xml");
            // OrderBy puts a null ParentId first, so top-level texts get database ids before any
            // child looks them up. A child can be inserted only after its parent appears earlier
            // in this order; otherwise the lookup throws KeyNotFoundException.
            var ordered = texts.OrderBy(x => x.ParentId);

            foreach (var text in ordered)
            {
                if (text.ParentId.HasValue)
                {
                    text.ParentId = _kimHtmlXmlTextIdDictionary[text.ParentId.Value];
                }

                var currHtmlXmlTextId = _kogeDataUploadDal.UploadKimHtmlXmlText(text);

                _kimHtmlXmlTextIdDictionary.Add(text.Id, currHtmlXmlTextId);
            }
        }

        private void UploadMain_Subjects()
        {
            // Subjects reference nothing else; their ids are mapped for UploadMain_SubjectExams.
            var mainSubjects = (List<main_Subjects>)GetList(typeof(List<main_Subjects>), "main_Subjects.xml");

            foreach (var mainSubject in mainSubjects)
            {
                var mainSubjectsId = _kogeDataUploadDal.UploadMainSubjects(mainSubject);
                _mainSubjectsIdDictionary.Add(mainSubject.Id, mainSubjectsId);
            }
        }

        private void UploadMain_SubjectExams()
        {

            var mainSubjectExams = (List<main_SubjectExams>)GetList(typeof(List<main_SubjectExams>), "main_SubjectExams.xml");

            // The same ordering applies to GroupId: exams without a group come first, so a group's
            // own row is mapped before members refer to it.
            foreach (var item in mainSubjectExams.OrderBy(x => x.GroupId))
            {

                if (item.GroupId.HasValue)
                {
                    item.GroupId = _mainSubjectExamsIdDictionary[item.GroupId.Value];
                }

                if (item.SubjectId.HasValue)
                {
                    item.SubjectId = _mainSubjectsIdDictionary[item.SubjectId.Value];
                }

                var mainSubjectExamsId = _kogeDataUploadDal.UploadMainSubjectExams(item);
                _mainSubjectExamsIdDictionary.Add(item.Id, mainSubjectExamsId);
            }
        }

        private void UploadPlc_StationWorkers()
        {
            // Positions go in before workers because each worker's PositionId is remapped through
            // this map. UploadKoge_WorkerOnExam later reads both this map and the worker map.
            var positions = (List<plc_SWorkerPositions>)GetList(typeof(List<plc_SWorkerPositions>), "plc_SWorkerPositions.xml");

            foreach (var position in positions)
            {
                var positionId = _kogeDataUploadDal.UploadPlcSWorkerPositions(position);
                _sWorkerPositionsIdDictionary.Add(position.Id, positionId);
            }

            var workers = (List<pl_StationWorkers>)GetList(typeof(List<pl_StationWorkers>), "pl_StationWorkers.xml");

            foreach (var worker in workers)
            {
                if (worker.OOId.HasValue)
                {
                    worker.OOId = _ooIdDictionary[worker.OOId.Value];
                }

                worker.PositionId = _sWorkerPositionsIdDictionary[worker.PositionId];

                worker.UserInfoId = _userInfoIdDictionary[worker.UserInfoId];

                var plStationWorkersId = _kogeDataUploadDal.UploadPlStationWorkers(worker);
                _plStationWorkersIdDictionary.Add(worker.Id, plStationWorkersId);
            }
        }

        private void UploadPl_UserInfo()
        {
            // User info rows are inserted as read. Their ids are used by station workers and also
            // become participant ids.
            var uInfos = (List<pl_UserInfo>)GetList(typeof(List<pl_UserInfo>), "pl_UserInfo.xml");

            foreach (var uInfo in uInfos)
            {
                var plUserInfoId = _kogeDataUploadDal.UploadPlUserInfo(uInfo);
                _userInfoIdDictionary.Add(uInfo.Id, plUserInfoId);
            }
        }

        private void UploadKoge_PPEAndAuditoriums()
        {
            // Regions are inserted without keeping ids. MSU ids are kept only in the local
            // msuDictionary, because only OO rows refer to them here.
            var regions = (List<pl_Regions>)GetList(typeof(List<pl_Regions>), "pl_Regions.xml");

            foreach (var region in regions)
            {
                _kogeDataUploadDal.UploadPlRegions(region);
            }

            var msus = (List<pl_MSU>)GetList(typeof(List<pl_MSU>), "pl_MSU.xml");
            var msuDictionary = new Dictionary<int, int>();

            foreach (var msu in msus)
            {
                var msuId = _kogeDataUploadDal.UploadPlMSU(msu);
                msuDictionary.Add(msu.Id, msuId);
            }

            var oos = (List<pl_OO>)GetList(typeof(List<pl_OO>), "pl_OO.xml");

            foreach (var oo in oos)
            {
                oo.MsuId = msuDictionary[oo.MsuId];

                var ooId = _kogeDataUploadDal.UploadPlOO(oo);
                _ooIdDictionary.Add(oo.Id, ooId);
            }

            // Only the first koge_PPE row is inserted, and an empty file makes First throw
            // InvalidOperationException.
            var ppe = ((List<koge_PPE>)GetList(typeof(List<koge_PPE>), "koge_PPE.xml")).First();

            if (ppe.SchoolID.HasValue)
            {
                ppe.SchoolID = _ooIdDictionary[ppe.SchoolID.Value];
            }

            var ppeId = _kogeDataUploadDal.UploadKogePPE(ppe);
            _kogePPEIdDictionary.Add(ppe.Id, ppeId);

            var auds = (List<koge_Auditoriums>)GetList(typeof(List<koge_Auditoriums>), "koge_Auditoriums.xml");

            foreach (var aud in auds)
            {
                // Every auditorium must belong to that single PPE; any other PPEID throws
                // KeyNotFoundException.
                aud.PPEID = _kogePPEIdDictionary[aud.PPEID];

                var audId = _kogeDataUploadDal.UploadKogeAuditoriums(aud);
                _kogeAuditoriumsIdDictionary.Add(aud.Id, audId);
            }
        }

        /// <summary>
        /// Finds the entry by exact name, extracts it with the fixed archive password into memory,
        /// and deserializes it with an XmlSerializer for type. Each call rereads the archive and
        /// returns a new list, and the caller's cast must match type. A missing entry throws
        /// ApplicationException naming the file.
        /// </summary>
        private object GetList(Type type, string fileName)
        {
            var serializer = new XmlSerializer(type);
            var entry = _entries.FirstOrDefault(x => x.FileName == fileName);

            if (entry == null)
                throw new ApplicationException("В архиве с рассадкой не найден файл " + fileName);

            using (var ms = new MemoryStream())
            {
                entry.ExtractWithPassword(ms, "ZIP_ARCHIVE_PASSWORD");
                // Rewinds after extraction so the serializer reads from the start of the XML.
                ms.Seek(0, SeekOrigin.Begin);

                return serializer.Deserialize(ms);
            }
        }
    }
}
