/*
 * Serializable description of one KOGE act report: the station, subject, exam date, seat position,
 * software version, machine details and hashes. The constructor stamps the creation time and
 * report type, and GetReportName builds the .dat file name from the identifying fields.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace WELSAREX.Web.SelfHosted.Services.Act
{
    [Serializable]
    public class ActReport
    {
        public ActReport()
        {
            // Local time, not UTC; since the property is settable, a deserialized report keeps the
            // value stored in its data.
            CreateDate = DateTime.Now;
            ReportTypes = ReportTypes.KogeAct;
        }

        public ReportTypes ReportTypes { get; set; }
        public int RegionCode { get; set; }
        public int StationCode { get; set; }
        public int SubjectCode { get; set; }
        public int WaveCode { get; set; }
        public string SubjectName { get; set; }
        public DateTime ExamDate { get; set; }
        public int AuditoryCode { get; set; }
        public int PositionNumber { get; set; }
        public string RowNum { get; set; }
        public string ColNum { get; set; }
        public bool IsReserve { get; set; }
        public DateTime CreateDate { get; set; }
        public string SoftVersion { get; set; }
        public ComputerInfo ComputerInfo { get; set; }
        public string ComputerUniqueHash { get; set; }
        public string ComputerUniqueValue { get; set; }
        public DateTime? SeatFileDate { get; set; }
        public Guid PpeExamGuid { get; set; }
        public string KimMd5 { get; set; }

        public virtual string GetReportName()
        {
            // Numeric fields are zero-padded, so StationCode 5 gives 0005 and SubjectCode 7 gives
            // 07; RowNum and ColNum go in unchanged, so the loop below replaces any character that
            // is invalid in a file name with an underscore.
            var reportName = $"ACT_KOGE_{StationCode:0000}_{ExamDate:yyyy_MM_dd}_{SubjectCode:00}_" +
                $"{AuditoryCode:0000}_{RowNum}_{ColNum}.dat";
            var invalidChar = Path.GetInvalidFileNameChars();
            foreach (var c in invalidChar)
            {
                reportName = reportName.Replace(c, '_');
            }
            return reportName;
        }
    }
}
