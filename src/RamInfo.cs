/*
 * Builds a memory summary from WMI queries run once in the constructor: total physical memory
 * comes from the first Win32_ComputerSystem row, and each Win32_PhysicalMemory row becomes one
 * RamStickInfo. The memory type shown in FullName is looked up in RamTypes from each module's
 * numeric code, so the last module enumerated decides it. Any exception during the queries is
 * swallowed, leaving whatever was gathered up to that point.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace IxneLio.Model
{
    public class RamInfo
    {
        /// <summary>
        /// One installed memory module; text fields read "?" when WMI returns null for them.
        /// </summary>
        public class RamStickInfo
        {
            public string Speed { get; set; }
            public long Capacity { get; set; }
            /// <summary>
            /// Stays 0 when the module reports no capacity, because the constructor only converts
            /// positive byte counts.
            /// </summary>
            public int CapacityGB { get; set; }
            public string CapacityString { get { return $"{CapacityGB} GB"; } }
            public string Manufacturer { get; set; }
            public string PartNumber { get; set; }
            public string SerialNumber { get; set; }
            public string Channel { get; set; }
        }
        public long Capacity { get; private set; }
        public int CapacityGB { get; private set; }
        public string CapacityString { get { return $"{CapacityGB} GB"; } }
        /// <summary>
        /// Null until a module is enumerated, so FullName can end in a space that the Trim in
        /// FullName removes.
        /// </summary>
        public string RAM_Type { get; private set; }

        public string FullName
        {
            get
            {
                return $"{CapacityString} {RAM_Type}".Trim();
            }
        }

        public List<RamStickInfo> RamSticks { get; private set; } = new List<RamStickInfo>();
        /// <summary>
        /// Both queries run inside one try, so a failure in the module query keeps the total
        /// already set, and a failure in the first query leaves everything at defaults.
        /// </summary>
        public RamInfo()
        {
            //Get the RAM Type
            try
            {
                //Get the overall memory size
                using (ManagementObjectSearcher objMOS = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject item in objMOS.Get())
                    {
                        // Only the first row is used; the break stops after it, and a null value
                        // becomes 0.
                        Capacity = Convert.ToInt64(item["TotalPhysicalMemory"] ?? 0);
                        CapacityGB = Globals.ByteToGB(Capacity);
                        break;
                    }
                }

                //Get the values for all the different installed RAM sticks
                using (ManagementObjectSearcher objMOS = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory"))
                {
                    foreach (ManagementObject item in objMOS.Get())
                    {
                        var rsi = new RamStickInfo();
                        rsi.Manufacturer = item["Manufacturer"]?.ToString() ?? "?";
                        rsi.Capacity = item["Capacity"] != null ? Convert.ToInt64(item["Capacity"]) : 0;
                        rsi.Speed = item["Speed"]?.ToString() ?? "?";
                        rsi.PartNumber = item["PartNumber"]?.ToString() ?? "?";
                        rsi.SerialNumber = item["SerialNumber"]?.ToString() ?? "?";
                        rsi.Channel = item["DeviceLocator"]?.ToString() ?? "?";
                        if (rsi.Capacity > 0)
                        {
                            rsi.CapacityGB = Globals.ByteToGB(rsi.Capacity);
                        }

                        // MemoryType of 0 means no usable code here, so the SMBIOS field is tried
                        // next; if both are missing rt stays 0, which has no entry and maps to
                        // "?".
                        int rt = item["MemoryType"] != null ? Convert.ToInt32(item["MemoryType"]) : 0;
                        if (rt == 0)
                        {
                            rt = item["SMBIOSMemoryType"] != null ? Convert.ToInt32(item["SMBIOSMemoryType"]) : 0;
                        }

                        // Assigned for every module, so with mixed types the value comes from the
                        // last module returned by the query.
                        RAM_Type = RamTypes.TryGetValue(rt, out var memType) ? memType : "?";

                        RamSticks.Add(rsi);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Codes without an entry, such as 23 or 0, make the constructor's lookup fall back to "?".
        /// </summary>
        public static Dictionary<int, string> RamTypes = new Dictionary<int, string> {
        { 1, "Sonstiges" },
        { 2, "DRAM" },
        { 3, "DRAM (Synchron)" },
        { 4, "DRAM (Cache)" },
        { 5, "EDO" },
        { 6, "EDRAM" },
        { 7, "VRAM" },
        { 8, "SRAM" },
        { 9, "RAM" },
        { 10, "ROM" },
        { 11, "Blitz" },
        { 12, "EEPROM" },
        { 13, "FEPROM" },
        { 14, "EPROM" },
        { 15, "CDRAM" },
        { 16, "3DRAM" },
        { 17, "SDRAM" },
        { 18, "SGRAM" },
        { 19, "RDRAM" },
        { 20, "DDR" },
        { 21, "DDR2" },
        { 22, "DDR2 FB-DIMM" },
        { 24, "DDR3" },
        { 25, "FBD2" },
        { 26, "DDR4" },
        { 34, "DDR5" },
    };
    }
}
