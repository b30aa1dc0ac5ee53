/*
 * Collects hardware and operating system details for an act report and derives a machine
 * identifier. ComputerInfo.GatherSystemInfo fills its properties from Linux proc and os-release
 * files and a bash awk call, and ToString renders them as Russian labelled lines. WmiUtility
 * instead queries Windows WMI and the registry for six values, joins them with pipes and hashes
 * their UTF-16 bytes. The joined value is cached in a static field, and GetNewUniqueHash
 * recomputes it on demand.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using WELSAREX.Web.SelfHosted.Extensions;

namespace WELSAREX.Web.SelfHosted.Services.Act
{
    [Serializable]
    public class ComputerInfo
    {
        public string ComputerName { get; set; }
        public string Processor { get; set; }
        public string Cores { get; set; }
        public int CoresOS { get; set; }
        public double Memory { get; set; }
        public string Os { get; set; }
        public string Architecture { get; set; }
        public double TimeZone { get; set; }
        public double PhysicalMemoryFree { get; set; }
        public string Resolution { get; set; }
        public string MacAddress { get; set; }

        /// <summary>
        /// Writes every property except MacAddress, one per line, and puts Os and Architecture
        /// together on one line.
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder();
            text.AppendLine("Имя компьютера: " + ComputerName);
            text.AppendLine("Процессор: " + Processor);
            text.AppendLine("Кол-во физических ядер: " + Cores);
            text.AppendLine("Кол-во ядер всего: " + CoresOS);
            text.AppendLine($"Оперативная память: {Memory} МБ.");
            text.AppendLine($"ОС: {Os} {Architecture}");
            text.AppendLine($"Зона: {TimeZone}");
            text.AppendLine($"Физической памяти: {PhysicalMemoryFree} МБ.");
            text.AppendLine($"Экран: {Resolution}");
            return text.ToString();
        }
        
        /// <summary>
        /// Reads Linux proc and os-release files; a missing cpuinfo or os-release throws out of
        /// this method, while the RAM and free memory steps swallow their own errors.
        /// </summary>
        public void GatherSystemInfo()
        {
            // Processor and Cores
            using (StreamReader sr = new StreamReader("/proc/cpuinfo"))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // cpuinfo repeats these keys for each logical processor, so the values from
                    // the last block are the ones kept; a file without these keys leaves both
                    // properties null.
                    if (line.StartsWith("model name"))
                    {
                        // Takes the text after the first colon, so "model name : X" gives "X".
                        Processor = line.Split(':')[1].Trim();
                    }
                    else if (line.StartsWith("cpu cores"))
                    {
                        Cores = line.Split(':')[1].Trim();
                    }
                }
            }

            // RAM
            try
            {
                using (StreamReader sr = new StreamReader("/proc/meminfo"))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.StartsWith("MemTotal:", StringComparison.OrdinalIgnoreCase))
                        {
                            // A line such as "MemTotal:       16384256 kB" splits into three
                            // parts: the label, the number and the unit.
                            var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length == 3 && parts[2] == "kB" && long.TryParse(parts[1], out var memoryKb))
                            {
                                // Integer division happens before the result is stored in the
                                // double, so 16384256 kB becomes exactly 16000 MB and any
                                // remainder is dropped.
                                Memory = memoryKb / 1024; // Convert the memory size to MB
                            }
                            // Stops at the first MemTotal line even when it could not be parsed,
                            // which leaves Memory at 0.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error getting RAM size: " + ex.Message);
            }
            
            // Free physical memory, MB
            try
            {   
                // awk prints the MemAvailable value in kB divided by 1024 and truncated to an
                // integer, so the output is a whole number of MB.
                var startInfo = new ProcessStartInfo
                {
                    FileName = "/bin/bash",
                    Arguments = "-c \"awk '/^MemAvailable:/ { print int($2 / 1024) }' /proc/meminfo\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(startInfo))
                {
                    if (process != null)
                    {
                        // Standard output is read to the end before waiting for exit, which keeps
                        // the child process from blocking on a full pipe; empty or non-numeric
                        // output makes Parse throw, and the catch below leaves the value at 0.
                        PhysicalMemoryFree = double.Parse(process.StandardOutput.ReadToEnd().Trim());
                        process.WaitForExit();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error getting free physical memory: " + ex.Message);
            }
            
            // Core count
            CoresOS = Environment.ProcessorCount;

            // OS and Architecture
            using (StreamReader sr = new StreamReader("/etc/os-release"))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (line.StartsWith("PRETTY_NAME"))
                    {
                        // Value after the first '=' with its surrounding double quotes removed, so
                        // PRETTY_NAME="Example OS" gives Example OS.
                        Os = line.Split('=')[1].Trim('"');
                    }
                    else if (line.StartsWith("VERSION_ID"))
                    {
                        // Architecture receives the VERSION_ID value, and ToString prints it after
                        // Os.
                        Architecture = line.Split('=')[1].Trim('"');
                    }
                }
            }

            // Time Zone
            TimeZone = System.TimeZoneInfo.Local.BaseUtcOffset.TotalHours;
        }
    }

    public class WmiUtility
    {
        /// <summary>
        /// Joined value shared by all callers: GetUniqueValue fills it on first use, and
        /// GetNewUniqueValue clears it before recomputing.
        /// </summary>
        private static string _uniqueValue;

        private static string GetComputerUniqueHash(string computerUniqueValue)
        {
            // Encoding.Unicode gives UTF-16 little-endian bytes, two per character, which then
            // pass through the GetMd5HashByte and ByteToString extensions.
            return Encoding.Unicode.GetBytes(computerUniqueValue).GetMd5HashByte().ByteToString();
        }

        private static string GetNewUniqueValue()
        {
            // The fresh value is returned but not stored, and the cleared field makes the next
            // GetUniqueValue call compute and cache the value again.
            _uniqueValue = null;
            return GetComputerUniqueValue();
        }

        private static string GetUniqueValue()
        {
            // ??= assigns only when the field is null, so the WMI and registry queries run once
            // each time the cache is filled.
            return _uniqueValue ??= GetComputerUniqueValue();
        }

        public static string GetNewUniqueHash(out string value)
        {
            value = GetNewUniqueValue();
            return GetComputerUniqueHash(value);
        }

        public static string GetUniqueHash(out string value)
        {
            value = GetUniqueValue();
            return GetComputerUniqueHash(value);
        }

        /// <summary>
        /// Six parts are separated by '|'; a part that fails comes back empty but keeps its
        /// separators, so a missing BIOS serial gives "uuid||board|..." and every later part stays
        /// in its position.
        /// </summary>
        private static string GetComputerUniqueValue()
        {
            var keyBuilder = new StringBuilder();
            
            // Get UUID
            keyBuilder.Append(GetWmiValue("Win32_ComputerSystemProduct", "UUID"));
            keyBuilder.Append("|");
            
            // Get BIOS Serial Number
            keyBuilder.Append(GetWmiValue("Win32_bios", "SerialNumber"));
            keyBuilder.Append("|");

            // Get Motherboard Serial Number
            keyBuilder.Append(GetWmiValue("Win32_BaseBoard", "SerialNumber"));
            keyBuilder.Append("|");

            // Get CPU ID
            keyBuilder.Append(GetWmiValue("Win32_Processor", "ProcessorID"));
            keyBuilder.Append("|");

            // Get Windows system partition
            keyBuilder.Append(GetWindowsSerialNumberDrive());
            keyBuilder.Append("|");
            
            // Get windows cryptography machine id
            keyBuilder.Append(GetMachineGuid());

            return keyBuilder.ToString();
        }

        /// <summary>
        /// Returns the property of the first instance found; a failed query, no instances, or a
        /// null value (whose ToString call throws and is caught) all give an empty string.
        /// </summary>
        private static string GetWmiValue(string className, string propertyName)
        {
            try
            {
                // Query WMI for the specific property
                using var searcher = new ManagementObjectSearcher($"SELECT {propertyName} FROM {className}");
                using var collection = searcher.Get();

                foreach (var managementBaseObject in collection)
                {
                    return managementBaseObject.Properties[propertyName].Value.ToString();
                }
            }
            catch (Exception)
            {
                // Ignore errors for this property and continue
            }

            return string.Empty;
        }

        private static string GetSerialNumberFromDrive(string driveLetter)
        {
            // Expects a drive id such as "C:"; input of any other length returns empty without
            // querying.
            if (driveLetter.Length != 2) return string.Empty;
            
            try
            {
                // Walks from the logical disk to its partitions, then from each partition to its
                // physical drive, and returns the serial of the first drive reached; a failed
                // query gives an empty string.
                using var partSearcher = new ManagementObjectSearcher("ASSOCIATORS OF " +
                    "{Win32_LogicalDisk.DeviceID='" + driveLetter + "'} WHERE " +
                    "ResultClass=Win32_DiskPartition");
                foreach (var partObject in partSearcher.Get())
                {
                    using var driveSearcher = new ManagementObjectSearcher("ASSOCIATORS OF "+
                        "{Win32_DiskPartition.DeviceID='" + partObject["DeviceID"] + "'} WHERE " +
                        "ResultClass=Win32_DiskDrive");
                    foreach (var driveObject in driveSearcher.Get())
                    {
                        // A drive that reports no serial yields null, which Append then skips.
                        return (string)driveObject["SerialNumber"];
                    }
                }
            }
            catch
            {
                return string.Empty;
            }
            
            return string.Empty;
        }
        
        private static string GetWindowsSerialNumberDrive(){
            // For a Windows folder such as C:\Windows the root is C:\, and removing the separator
            // leaves C:, the form GetSerialNumberFromDrive expects.
            var windowsDrivePath =  Directory.GetDirectoryRoot(
                Environment.GetFolderPath(
                    Environment.SpecialFolder.Windows)).Replace(Path.DirectorySeparatorChar.ToString(), string.Empty);
            return GetSerialNumberFromDrive(windowsDrivePath);
        }

        private static string GetMachineGuid()
        {
            var keyUrl = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography";
            // Registry.GetValue returns the empty default when the value is missing and null when
            // the key itself does not exist; in both cases nothing is added to the joined string.
            return (string)Microsoft.Win32.Registry.GetValue(
                keyUrl, 
                "MachineGuid", 
                string.Empty);
        }
    }
}
