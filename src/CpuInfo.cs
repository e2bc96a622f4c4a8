using System;
using System.Management;
using System.Text.RegularExpressions;

namespace IxneLio.Model
{
    public class CpuInfo
    {
        public string Name { get; private set; } = "?";
        /// <summary>
        /// Maximum clock speed in MHz.
        /// </summary>
        public int CPU_Clock { get; private set; }
        public int CPU_Cores_Physical { get; private set; }

        /// <summary>
        /// Only the first Win32_Processor is read. Any WMI failure is swallowed, so the values keep
        /// their defaults.
        /// </summary>
        public CpuInfo()
        {
            try
            {
                using (ManagementObjectSearcher objMOS = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
                {
                    foreach (ManagementObject item in objMOS.Get())
                    {
                        Name = ListName(item["Name"]?.ToString() ?? "?");
                        CPU_Clock = Convert.ToInt32(item["MaxClockSpeed"] ?? 0);
                        CPU_Cores_Physical = Convert.ToInt32(item["NumberOfCores"] ?? 0);
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Brings WMI's name into the form of the compatibility lists, e.g.
        /// "Intel(R) Core(TM) i7-8700 CPU @ 3.20GHz" becomes "Intel Core i7-8700".
        /// </summary>
        private static string ListName(string name)
        {
            name = Regex.Replace(name, @"\((R|TM)\)", "", RegexOptions.IgnoreCase);
            name = Regex.Replace(name, @"\s+", " ").Trim();
            name = Regex.Replace(name, @"^\d+th Gen ", "");
            return Regex.Replace(name, @"( CPU| @| with | w/ | \d+-Core Processor).*$", "");
        }
    }
}
