/*
 * Builds a tree of fixed disks, their partitions and each partition's logical disks from WMI
 * queries run in the constructor, following the disk-to-partition and partition-to-logical-disk
 * associations. Free space flows upward by summing: logical disk values add into partitions,
 * partitions into drives, and drive GB values into the overall totals. The system drive letter
 * read first is matched against logical disk IDs to find the boot device. Unlike RamInfo, query
 * exceptions are not caught here and reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace IxneLio.Model
{
    public class StorageInfo
    {
        public class FixedStorage
        {
            public string DeviceID { get; internal set; }
            public string Name { get; internal set; }
            public string Model { get; internal set; }
            public string SerialNumber { get; internal set; }
            public string Firmware { get; internal set; }
            public string FullName
            {
                get
                {
                    // Starts from the trimmed Model and appends Name only when it adds something:
                    // Name alone if Model is blank, nothing if both match ignoring case, otherwise
                    // " (Name)"; for example Model "ABC" and Name "ABC Disk" give "ABC (ABC
                    // Disk)".
                    return Model?.Trim() + (!string.IsNullOrWhiteSpace(Name) ? string.IsNullOrWhiteSpace(Model) ? Name : Name.Equals(Model, StringComparison.OrdinalIgnoreCase) ? "" : $" ({Name})" : "");
                }
            }
            /// <summary>
            /// Groups partitions by type and takes the group with the fewest members, so with two
            /// "X" partitions and one "Y" the result is "Y"; equal counts keep the first group
            /// seen, and no partitions gives null.
            /// </summary>
            public string Type { get { return Partitions.GroupBy(x => x.Type).OrderBy(x => x.Count()).FirstOrDefault()?.FirstOrDefault()?.Type; } }
            public long PartitionCount { get; internal set; }
            public long Size { get; internal set; }
            public long Size_GB { get { return Globals.ByteToGB(Size); } }
            public string Size_String { get { return $"{Size_GB}GB"; } }
            /// <summary>
            /// Only partitions with associated logical disks contribute, since a partition's free
            /// space is the sum over its logical disks.
            /// </summary>
            public long FreeSpace { get { return Partitions.Sum(x => x.FreeSpace); } }
            public long FreeSpace_GB { get { return Globals.ByteToGB(FreeSpace); } }
            public string FreeSpace_String { get { return $"{FreeSpace_GB}GB"; } }

            public List<DiskPartitionInfo> Partitions { get; set; } = new List<DiskPartitionInfo>();
        }
        public class DiskPartitionInfo
        {
            public string DeviceID { get; set; }
            public string Name { get; set; }
            public string Type { get; set; }
            public long Size { get; internal set; }
            public long Size_GB { get { return Globals.ByteToGB(Size); } }
            public string Size_String { get { return $"{Size_GB}GB"; } }
            /// <summary>
            /// A partition with no logical disks reports 0 free space.
            /// </summary>
            public long FreeSpace { get { return LogicalDisks.Sum(x => x.FreeSpace); } }
            public long FreeSpace_GB { get { return Globals.ByteToGB(FreeSpace); } }
            public string FreeSpace_String { get { return $"{FreeSpace_GB}GB"; } }

            public List<LogicalDiskInfo> LogicalDisks { get; set; } = new List<LogicalDiskInfo>();
        }

        public class LogicalDiskInfo
        {
            public string DeviceID { get; set; }
            public string VolumeName { get; set; }
            public string FileSystem { get; set; }
            public long Size { get; internal set; }
            public long Size_GB { get { return Globals.ByteToGB(Size); } }
            public string Size_String { get { return $"{Size_GB}GB"; } }
            public long FreeSpace { get; internal set; }
            public long FreeSpace_GB { get { return Globals.ByteToGB(FreeSpace); } }
            public string FreeSpace_String { get { return $"{FreeSpace_GB}GB"; } }
        }

        /// <summary>
        /// Sums already-converted per-drive GB values, so each drive's conversion happens before
        /// the total rather than on the summed bytes.
        /// </summary>
        public long Overall_Size_GB { get { return Drives.Sum(x => x.Size_GB); } }
        public string Overall_Size_String { get { return $"{Overall_Size_GB} GB"; } }
        public long Overall_FreeSpace_GB { get { return Drives.Sum(x => x.FreeSpace_GB); } }
        public string Overall_FreeSpace_String { get { return $"{Overall_FreeSpace_GB} GB"; } }
        public string SystemDrive { get; private set; }

        /// <summary>
        /// Matches logical disk IDs against SystemDrive, which the constructor cuts to the letter
        /// plus colon, for example "C:"; if no drive matches, the boot values below fall back to 0.
        /// </summary>
        public FixedStorage BootDevice { get { return Drives.Where(x => x.Partitions.Any(y => y.LogicalDisks.Any(z => z.DeviceID == SystemDrive))).FirstOrDefault(); } }
        public long Boot_Size_GB { get { return BootDevice?.Size_GB ?? 0; } }
        public long Boot_FreeSpace_GB { get { return BootDevice?.FreeSpace_GB ?? 0; } }
        public string Boot_Size_String { get { return $"{Boot_Size_GB} GB"; } }
        public string Boot_FreeSpace_String { get { return $"{Boot_FreeSpace_GB} GB"; } }

        public List<FixedStorage> Drives { get; set; }

        public StorageInfo()
        {
            //Get the system partition
            using (ManagementObjectSearcher objMOS = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
            {
                foreach (ManagementObject item in objMOS.Get())
                {
                    // A missing value becomes an empty string so TypeCut can run on it; the break
                    // keeps only the first row.
                    SystemDrive = item["SystemDrive"]?.ToString() ?? "";
                    SystemDrive = TypeCut(SystemDrive, keep: true);
                    break;
                }
            }

            //Get the physical disks
            Drives = new List<FixedStorage>();
            using (ManagementObjectSearcher objMOS = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
            {
                foreach (ManagementObject disk in objMOS.Get())
                {
                    // Convert.ToInt64 on a null Partitions value yields 0, so PartitionCount is 0
                    // when WMI leaves it empty.
                    var hdd = new FixedStorage
                    {
                        DeviceID = disk["DeviceID"]?.ToString() ?? "",
                        Name = disk["Caption"]?.ToString() ?? "",
                        Model = disk["Model"]?.ToString() ?? "",
                        PartitionCount = Convert.ToInt64(disk["Partitions"]),
                        Size = (disk["Size"] != null ? Convert.ToInt64(disk["Size"]) : 0),
                        SerialNumber = disk["SerialNumber"]?.ToString() ?? "",
                        Firmware = disk["FirmwareRevision"]?.ToString() ?? "",
                    };

                    // A disk without a DeviceID cannot be used in the association query, so its
                    // Partitions list stays empty.
                    if (!string.IsNullOrWhiteSpace(hdd.DeviceID))
                    {
                        var diskPartitions = new List<DiskPartitionInfo>();
                        // The association query walks from this disk to its partitions; the
                        // DeviceID is inserted between single quotes inside the object path.
                        using (ManagementObjectSearcher objMOS2 = new ManagementObjectSearcher(new RelatedObjectQuery($"ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='{disk["DeviceID"]}'}} WHERE AssocClass=Win32_DiskDriveToDiskPartition")))
                        {
                            foreach (ManagementObject partition in objMOS2.Get())
                            {
                                var volume = new DiskPartitionInfo
                                {
                                    DeviceID = partition["DeviceID"]?.ToString(),
                                    Name = partition["Name"]?.ToString(),
                                    Type = partition["Type"]?.ToString(),
                                    Size = (partition["Size"] != null ? Convert.ToInt64(partition["Size"]) : 0)
                                };
                                // Keeps only the text before the first colon, dropping the colon
                                // itself: "X: Y" becomes "X"; types without a colon stay
                                // unchanged.
                                volume.Type = TypeCut(volume.Type, keep: false);

                                // Second association step, from the partition to the logical disks
                                // that hold the drive letters and free-space figures used by the
                                // sums above.
                                using (ManagementObjectSearcher objMOS3 = new ManagementObjectSearcher(new RelatedObjectQuery($"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{partition["DeviceID"]}'}} WHERE AssocClass=Win32_LogicalDiskToPartition")))
                                {
                                    foreach (ManagementObject logical in objMOS3.Get())
                                    {
                                        var logicalDisk = new LogicalDiskInfo
                                        {
                                            DeviceID = logical["DeviceID"]?.ToString(),
                                            VolumeName = logical["VolumeName"]?.ToString(),
                                            FileSystem = logical["FileSystem"]?.ToString(),
                                            Size = logical["Size"] != null ? Convert.ToInt64(logical["Size"]) : 0,
                                            FreeSpace = logical["FreeSpace"] != null ? Convert.ToInt64(logical["FreeSpace"]) : 0
                                        };
                                        volume.LogicalDisks.Add(logicalDisk);
                                    }
                                }

                                diskPartitions.Add(volume);
                            }
                        }
                        hdd.Partitions = diskPartitions;
                    }
                    // A drive is kept only when it has a non-blank display name and a GB size
                    // above 0, so disks reporting no size are dropped.
                    if (!string.IsNullOrWhiteSpace(hdd.FullName))
                    {
                        if (hdd.Size_GB > 0)
                        {
                            Drives.Add(hdd);
                        }
                    }
                }                
            }

            // Removes disks of the one virtual-disk model named here when they have exactly one
            // partition; that model with any other partition count is kept.
            Drives = Drives.Where(x => !x.Model.Equals("Microsoft Virtual Disk", StringComparison.OrdinalIgnoreCase) || x.PartitionCount != 1L).ToList();
        }
        
        /// <summary>
        /// Shortens a string at its first colon, keeping the colon when keep is true: "C:\" gives
        /// "C:" with keep true and "C" with keep false; strings without a colon are returned as
        /// they are.
        /// </summary>
        private string TypeCut(string str, bool keep = true)
        {
            if (str.Contains(":"))
            {
                return str.Substring(0, str.IndexOf(":") + ((keep == true) ? 1 : 0));
            }
            return str;
        }
    }
}
