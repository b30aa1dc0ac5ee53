/*
 * Builds, in memory, the archives a station imports in tests. Seating tables are XML-serialized
 * one list per file into a dictionary and zipped. The KIM archive wraps metadata around an inner
 * zip, and the specification archive holds specification.xml with two files. Seating tables link
 * only by ids, so changing one id means changing every row that points at it.
 */
using System.Xml.Serialization;
using Ionic.Zip;
using WELSAREX.Dal.SelfHosted.Models.KogeDto;
using WELSAREX.Models.SelfHosted;

namespace WELSAREX.Web.SelfHosted.Tests;

/// <summary>
/// Small archives as the station receives them: a seating archive (one PPE, one auditorium, subject 9, two participants
/// p1 and p2, technical specialist tech), a KIM archive and a specification archive for that subject and date.
/// </summary>
public static class Archives
{
    /// <summary>
    /// Default password of Zip, used for seating and KIM archives; SpecificationArchive passes null
    /// instead.
    /// </summary>
    public const string Password = "ZIP_ARCHIVE_PASSWORD";
    public const int SubjectCode = 9;
    public const string OrganiserCode = "ORG123";
    public static readonly DateTime ExamDate = new DateTime(2026, 12, 20, 10, 0, 0);

    /// <summary>
    /// A null password gives a plain zip. Otherwise DotNetZip applies its default traditional zip
    /// encryption, not the AES-256 used for result archives.
    /// </summary>
    public static byte[] Zip(Dictionary<string, byte[]> entries, string password = Password)
    {
        using var zip = new ZipFile { Password = password };
        foreach (var entry in entries)
            zip.AddEntry(entry.Key, entry.Value);
        using var ms = new MemoryStream();
        zip.Save(ms);
        return ms.ToArray();
    }

    /// <summary>
    /// Serializes with XmlSerializer for the static type T, so the root element follows T.
    /// </summary>
    public static byte[] Xml<T>(T value)
    {
        using var ms = new MemoryStream();
        new XmlSerializer(typeof(T)).Serialize(ms, value);
        return ms.ToArray();
    }

    /// <summary>
    /// Rows are serialized as a List&lt;T&gt;, so even a single row yields a list element. The
    /// indexer replaces an earlier entry of the same name.
    /// </summary>
    private static void Add<T>(Dictionary<string, byte[]> entries, string name, params T[] rows) => entries[name] = Xml(rows.ToList());

    /// <summary>
    /// Returns the raw entries so a test can edit or drop tables before zipping; Seating zips them
    /// unchanged.
    /// </summary>
    public static Dictionary<string, byte[]> SeatingEntries(DateTime examDate)
    {
        var e = new Dictionary<string, byte[]>();
        // Schedule 1's period 5 leads through exam day 1 and subject test 1 to test 1 and subject
        // code 9. PPE exam 1 ties PPE 1 to this schedule.
        Add(e, "sh_ExamShedule.xml", new sh_ExamShedule { Id = 1, Date = examDate, ExamDayPeriodId = 5 });
        Add(e, "koge_DocumentTypes_2_4.xml", new koge_DocumentTypes { Id = 1, Name = "Паспорт гражданина РФ" });
        Add(e, "koge_PPEExamStatuses.xml", new koge_PPEExamStatuses { Id = 1, Name = "Подготовлен" });
        // This Uid is what api/user reports as ParallelId.
        Add(e, "kimc_Parallels.xml", new kimc_Parallels { Id = 1, Code = 11, Name = "11", Uid = Guid.Parse("11111111-1111-1111-1111-111111111111") });
        Add(e, "kimc_FileLinkTypes.xml", new kimc_FileLinkTypes { Id = 17, Name = "КИМ" });
        Add(e, "koge_FileTypes.xml", new koge_FileTypes { Id = 1, Name = "КИМ" });
        // Code 1 is the organiser code of PPE exam 1. Codes 2, 3 and 4 are the sign-in codes of
        // p1, p2 and tech, reached through ParticipantPasswordID and WorkerPasswordID.
        Add(e, "koge_ActivationCodes.xml", new koge_ActivationCodes { Id = 1, Code = OrganiserCode },
            new koge_ActivationCodes { Id = 2, Code = "Part1" }, new koge_ActivationCodes { Id = 3, Code = "Part2" },
            new koge_ActivationCodes { Id = 4, Code = "Tech1" });
        Add(e, "pl_Regions.xml", new pl_Regions { Id = 77, Name = "Москва" });
        Add(e, "pl_MSU.xml", new pl_MSU { Id = 1, RegionId = 77, Name = "МСУ" });
        Add(e, "pl_OO.xml", new pl_OO { Id = 1, MsuId = 1, Name = "Школа № 1" });
        // PPE code 12 and auditorium code 101 reappear in the result export name, the PPE code
        // padded to 0012.
        Add(e, "koge_PPE.xml", new koge_PPE { Id = 1, SchoolID = 1, Code = 12, Name = "ППЭ 12" });
        Add(e, "koge_Auditoriums.xml", new koge_Auditoriums { Id = 1, PPEID = 1, Code = 101, Name = "Аудитория 101" });
        Add(e, "pl_UserInfo.xml",
            new pl_UserInfo { Id = 1, Login = "p1", Surname = "Иванов", Name = "Иван", SecondName = "Иванович", DocumentTypeId = 1, DocumentSeries = "4510", DocumentNumber = "123456" },
            new pl_UserInfo { Id = 2, Login = "p2", Surname = "Петрова", Name = "Анна", SecondName = "Сергеевна", DocumentTypeId = 1, DocumentSeries = "4511", DocumentNumber = "654321" },
            new pl_UserInfo { Id = 3, Login = "tech", Surname = "Сидоров", Name = "Пётр", SecondName = "Ильич", DocumentTypeId = 1, DocumentSeries = "4512", DocumentNumber = "111111" });
        Add(e, "plc_SWorkerPositions.xml", new plc_SWorkerPositions { Id = 1, Name = "Технический специалист" });
        Add(e, "pl_StationWorkers.xml", new pl_StationWorkers { Id = 1, OOId = 1, PositionId = 1, UserInfoId = 3 });
        Add(e, "main_Subjects.xml", new main_Subjects { Id = 1, Code = SubjectCode, Name = "Информатика" });
        Add(e, "main_SubjectExams.xml", new main_SubjectExams { Id = 1, Code = SubjectCode, Name = "Информатика", SubjectId = 1 });
        Add(e, "kim_HtmlXmlText.xml", new kim_HtmlXmlText { Id = 7, Html = "<p>Инструкция</p>" });
        Add(e, "main_Test.xml", new main_Test { Id = 1, HtmlTextId = 7, Name = "Информатика, 11 класс", Description = "Компьютерная форма", Duration = 60 });
        Add(e, "main_SubjectTests.xml", new main_SubjectTests { Id = 1, HtmlTextId = 7, TestId = 1, SubjectExamsId = 1, ParallelId = 1 });
        Add(e, "sh_ExamDays.xml", new sh_ExamDays { Id = 1, SubjectTestId = 1 });
        Add(e, "sh_ExamDayPeriods.xml", new sh_ExamDayPeriods { Id = 5, ExamDayId = 1 });
        Add(e, "koge_PPEExams.xml", new koge_PPEExams { Id = 1, PPEID = 1, ExamSheduleID = 1, ActivationCodeID = 1, PpeExamGuid = Guid.Parse("22222222-2222-2222-2222-222222222222") });
        Add(e, "pl_Classes.xml", new pl_Classes { Id = 1, OOId = 1, ParallelId = 1, Name = "11А" });
        Add(e, "pl_Participants.xml", new pl_Participants { Id = 1, OOId = 1, ClassId = 1 }, new pl_Participants { Id = 2, OOId = 1, ClassId = 1, IsOvz = true });
        // Only p1's test carries a KIM number. p2's has none, so the station derives one, as
        // AccountTests expects.
        Add(e, "pl_ParticipantTests.xml", new pl_ParticipantTests { Id = 1, ParticipantId = 1, SheduleId = 1, KimNumber = "1000017" },
            new pl_ParticipantTests { Id = 2, ParticipantId = 2, SheduleId = 1 });
        // The row and column of place 1 end up in the export file name of p1's result.
        Add(e, "koge_ParticipantsExamPlaces.xml",
            new koge_ParticipantsExamPlaces { Id = 1, ParticipantPasswordID = 2, AuditoriumID = 1, PPEExamsID = 1, ParticipantTestID = 1, PlaceRowNum = "1", PlaceColNum = "А" },
            new koge_ParticipantsExamPlaces { Id = 2, ParticipantPasswordID = 3, AuditoriumID = 1, PPEExamsID = 1, ParticipantTestID = 2, PlaceRowNum = "2", PlaceColNum = "Б" });
        // Seats station worker 1, which is user info 3 and login tech, in auditorium 1 with
        // sign-in code 4.
        Add(e, "koge_WorkerOnExam.xml", new koge_WorkerOnExam { Id = 1, WorkerPasswordID = 4, AuditoriumID = 1, PPEExamsID = 1, StationWorkerID = 1, SWorkerPositionID = 1 });
        return e;
    }

    public static byte[] Seating(DateTime examDate) => Zip(SeatingEntries(examDate));

    /// <summary>
    /// The outer zip takes the default password and holds metadata.xml beside the inner kim.zip.
    /// The Z in ExamDate is literal text, so examDate is written without conversion.
    /// </summary>
    public static byte[] Kim(int subjectCode, DateTime examDate, byte[] kimZip)
    {
        var metadata = $"<Kim><KimMd5>md5-of-kim</KimMd5><KimLoadDate>{examDate:yyyy-MM-dd}</KimLoadDate>" +
                       $"<ExamDate>{examDate:yyyy-MM-ddTHH:mm:ssZ}</ExamDate><SubjectCode>{subjectCode}</SubjectCode></Kim>";
        return Zip(new Dictionary<string, byte[]> { ["metadata.xml"] = System.Text.Encoding.UTF8.GetBytes(metadata), ["kim.zip"] = kimZip });
    }

    /// <summary>
    /// Template 100 holds task 101 (links to file 500, a zip, and 501, a pdf). Variant 1000: tasks 2000 and 2002 in group 7
    /// (text 101, keys 42 and 7), the voice task 2001 and the file task 2003. The test lasts 60 minutes, the audio part adds 10.
    /// </summary>
    public static SpecificationModel Specification() => new SpecificationModel
    {
        SubjectCode = SubjectCode,
        Items = new object[]
        {
            new SpecificationModelKim_HtmlXmlText { Id = 100, Html = "<div>КИМ [номер_КИМ]</div>" },
            new SpecificationModelKim_HtmlXmlText
            {
                Id = 101, ParentId = 100, NumberInGroup = 2,
                Html = "<p>Задание [наименование_файла] <a target=\"_blank\" href=\"../../api/files/500.zip/ext\" title=\"Архив &quot;data&quot;\">архив</a>" +
                       " <a href=\"../../api/files/501.pdf/ext\" title=\"Документ\">pdf</a></p>"
            },
            new SpecificationModelKim_HtmlXmlText { Id = 102, Html = "<p>Скажите [номер_КИМ]</p>" },
            new SpecificationModelKim_Files { Id = 500, FileName = "data.zip", MimeType = "application/zip", HtmlTextId = 101 },
            new SpecificationModelKim_Files { Id = 501, FileName = "doc.pdf", MimeType = "application/pdf", HtmlTextId = 101 },
            new SpecificationModelVariant { Id = 1000, Name = "Вариант 1" },
            new SpecificationModelVariantTask { Id = 2000, VariantId = 1000, Number = 1, HtmlTextId = 101, TaskTypeCode = 1, KeyText = "42", MaxMark = 1, TaskGroupId = 7, NumberInGroup = 1 },
            new SpecificationModelVariantTask { Id = 2001, VariantId = 1000, Number = 2, HtmlTextId = 102, TaskTypeCode = 11, IsVoice = true, MaxMark = 2 },
            new SpecificationModelVariantTask { Id = 2002, VariantId = 1000, Number = 3, HtmlTextId = 101, TaskTypeCode = 1, KeyText = "7", MaxMark = 1, TaskGroupId = 7, NumberInGroup = 2 },
            new SpecificationModelVariantTask { Id = 2003, VariantId = 1000, Number = 4, HtmlTextId = 102, TaskTypeCode = 2, IsFile = true, MaxMark = 3 },
            new SpecificationModelTestSettings { Duration = 60, AudioDuration = 10, UsesKeyboard = true }
        }
    };

    /// <summary>
    /// A plain zip holding readme.txt; the same bytes on every call
    /// </summary>
    public static byte[] DataZip() => DataZipBytes.Value;

    /// <summary>
    /// Built once, because zip entries record their modification time and a fresh build on each
    /// call could give different bytes.
    /// </summary>
    private static readonly Lazy<byte[]> DataZipBytes = new(() =>
    {
        using var zip = new ZipFile();
        zip.AddEntry("readme.txt", "data");
        using var ms = new MemoryStream();
        zip.Save(ms);
        return ms.ToArray();
    });

    /// <summary>
    /// Unencrypted. The two files are stored as files/500 and files/501 without extensions,
    /// matching the Kim_Files ids that task text 101 links to.
    /// </summary>
    public static byte[] SpecificationArchive(SpecificationModel model) => Zip(new Dictionary<string, byte[]>
    {
        ["specification.xml"] = Xml(model),
        ["files/500"] = DataZip(),
        ["files/501"] = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 doc")
    }, null);
}
