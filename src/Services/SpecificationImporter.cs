/*
 * Imports an exam specification from an opened zip archive, and builds an act report that
 * describes the active exam and the local computer. Run deserializes the first .xml entry into a
 * SpecificationModel. It fills each Kim_Files item with the bytes of its matching "files/{Id}"
 * entry and passes the model, with the exam date, to the upload repository. It then clears the
 * file bytes and trims unmanaged memory. CreateReport combines the active exam info and the
 * prepared KIM file's checksum with machine details and the assembly version.
 */
using Ionic.Zip;
using WELSAREX.Dal.SelfHosted.Helpers;
using WELSAREX.Dal.SelfHosted.Repositories.Interfaces;
using WELSAREX.Models.SelfHosted;
using System.Xml.Serialization;

namespace WELSAREX.Web.SelfHosted.Services
{
    public class SpecificationImporter : ISpecificationImporter
    {
        private readonly ISpecificationUploadRepository _specificationUploadRepository;
        private readonly IExamSetUpRepository _examSetUpRepository;
        private readonly IKimFilesRepository _kimFilesRepository;

        public SpecificationImporter(
            ISpecificationUploadRepository specificationUploadRepository,
            IExamSetUpRepository examSetUpRepository,
            IKimFilesRepository kimFilesRepository)
        {
            _specificationUploadRepository = specificationUploadRepository;
            _examSetUpRepository = examSetUpRepository;
            _kimFilesRepository = kimFilesRepository;
        }
        public void Run(ICollection<ZipEntry> zipEntries, DateTime examDate)
        {
            // Only the first entry whose name ends in .xml is used, matched without regard to
            // case; any other xml entries are ignored.
            var xmlFile = zipEntries.FirstOrDefault(x =>
                    x.FileName.ToLower().EndsWith(".xml")
                );

            if (xmlFile == null) throw new ApplicationException("xml файл не найден");

            var serializer = new XmlSerializer(typeof(SpecificationModel));
            SpecificationModel specification = null;

            using (var stream = new MemoryStream())
            {
                xmlFile.Extract(stream);
                // Extraction leaves the position at the end of the stream, so it must be rewound
                // or the deserializer would read nothing.
                stream.Seek(0, SeekOrigin.Begin);
                specification = (SpecificationModel)serializer.Deserialize(stream);
            }

            // The list holds the same objects as specification.Items, so the bytes assigned below
            // reach the repository through the model.
            var items = specification.Items.OfType<SpecificationModelKim_Files>().ToList();

            if (items.Any())
            {
                foreach (var fileItem in items)
                {
                    // The name must match exactly and case-sensitively, e.g. Id 7 needs an entry
                    // named "files/7"; one missing file aborts the import before the repository is
                    // called.
                    var fileEntry = zipEntries.FirstOrDefault(x => x.FileName == $"files/{fileItem.Id}");
                    if (fileEntry == null) throw new ApplicationException($"Не найден файл Id={fileItem.Id}");

                    using (var stream = new MemoryStream())
                    {
                        fileEntry.Extract(stream);
                        fileItem.Data = stream.ToArray();
                        stream.SetLength(0);
                    }
                }
            }

            _specificationUploadRepository.Run(specification, examDate);

            // Once stored, the payloads are released so the large byte arrays can be collected
            // before unmanaged memory is trimmed.
            foreach (var fileItem in items)
            {
                fileItem.Data = null;
            }

            items.Clear();
            specification.Items = null;
            specification = null;
            MemoryHelper.TrimUnmanagedMemory();
        }

        public Act.ActReport CreateReport()
        {
            var examInfo = _examSetUpRepository.GetActiveExamInfo();
            var kim = _kimFilesRepository.GetKimFileWithoutDataForPreparedExam();

            // Region, position and wave codes are fixed at zero and IsReserve at false; the
            // remaining fields come from the exam info, the KIM file and this machine.
            var act = new Act.ActReport
            {
                RegionCode = 0,
                AuditoryCode = examInfo.AuditoriumCode,
                StationCode = examInfo.StationCode,
                IsReserve = false,
                PositionNumber = 0,
                SubjectCode = examInfo.SubjectCode,
                WaveCode = 0,
                SubjectName = examInfo.SubjectName,
                ExamDate = examInfo.ExamDate,
                SoftVersion = ApplicationVersionFull(System.Reflection.Assembly.GetExecutingAssembly()),
                RowNum = examInfo.PlaceRowNum,
                ColNum = examInfo.PlaceColNum,
                ComputerInfo = this.GetComputerInfo(),
                SeatFileDate = examInfo.SeatFileDate,
                PpeExamGuid = examInfo.PpeExamGuid,
                KimMd5 = kim.Checksum,
            };

            return act;
        }
        private Act.ComputerInfo GetComputerInfo()
        {
            var computerInfo = new Act.ComputerInfo();

            computerInfo.ComputerName = System.Environment.MachineName;
            computerInfo.Cores = Environment.ProcessorCount.ToString();
            computerInfo.Os = Environment.OSVersion.ToString();

            // Only the first interface in the list is used; if there is none, MacAddress stays
            // unset.
            var nic = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault();

            if (nic != null)
            {
                // Address bytes are joined with colons, e.g. 00-1A-2B becomes 00:1A:2B.
                computerInfo.MacAddress = BitConverter.ToString(nic.GetPhysicalAddress().GetAddressBytes()).Replace('-', ':');
            }

            try
            {
                // Any error while gathering extra system info is swallowed, so the report is still
                // built with the basic fields.
                computerInfo.GatherSystemInfo();
            }
            catch (Exception) { }

            return computerInfo;
        }
        private string ApplicationVersionFull(System.Reflection.Assembly assembly)
        {
            return string.Format("{0}.{1}.{2}",
                assembly.GetName().Version.Major,
                assembly.GetName().Version.Minor,
                assembly.GetName().Version.Build
            );
        }
    }
}
