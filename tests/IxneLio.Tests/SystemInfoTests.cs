using IxneLio.Model;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace IxneLio.Tests
{
    public class SystemInfoTests
    {
        /// <summary>
        /// Builds SystemInfo as the program does, on a repository file of this folder in which the
        /// given properties of the first instance of their class are changed.
        /// </summary>
        private static SystemInfo Machine(string repository, params (string Class, string Property, string Value)[] changes)
        {
            // Repository names resolve against the test output folder, so current.xml and
            // older.xml must be copied there.
            var doc = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, repository));
            foreach (var change in changes)
                doc.Descendants(change.Class).First().Element(change.Property).Value = change.Value;
            // One fixed path is overwritten on each call. It works because xUnit runs the tests of
            // one class one after another.
            string path = Path.Combine(Path.GetTempPath(), "IxneLio.Tests.wmi.xml");
            doc.Save(path);
            // The variable is process-wide, so the latest Machine call decides what any later WMI
            // query reads.
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", path);
            return new SystemInfo();
        }

        [Fact]
        public void Overview()
        {
            var info = Machine("current.xml");

            Assert.Equal("Dell Inc.", info.Manufacturer);
            Assert.Equal("Latitude 7420", info.Model);
            Assert.Equal("7XK2Q93", info.SerialNumber);
            Assert.Equal("Intel(R) Iris(R) Xe Graphics", info.GPU);
            Assert.Equal(DeviceType.Notebook, info.DeviceType);
            Assert.Equal("BIOS", info.BootMode);
            Assert.Equal("Microsoft Windows 10 Pro (Build 19045)", info.OS.FullName);
            Assert.True(info.OS.UnderWin11);
        }

        [Fact]
        public void Ram()
        {
            var ram = Machine("current.xml").RAM;

            Assert.Equal(16, ram.CapacityGB);
            Assert.Equal("16 GB DDR4", ram.FullName);
            Assert.Equal(new[] { "DIMM A 8 GB 3200 41A3C5E2", "DIMM B 8 GB 3200 41A3C5F7" },
                ram.RamSticks.Select(x => $"{x.Channel} {x.CapacityString} {x.Speed} {x.SerialNumber}"));
        }

        [Fact]
        public void Storage()
        {
            var storage = Machine("current.xml").Storage;

            // The virtual disk with one partition is left out.
            Assert.Equal(new[] { "SanDisk Ultra USB 3.0 USB Device", "Samsung SSD 980 500GB" }, storage.Drives.Select(x => x.FullName));
            var boot = storage.BootDevice;
            // Same checks identity, so BootDevice must be the very object held in Drives, not an
            // equal copy.
            Assert.Same(storage.Drives[1], boot);
            Assert.Equal(new[] { "GPT", "GPT", "GPT" }, boot.Partitions.Select(x => x.Type));
            Assert.Equal("C: NTFS", string.Join(";", boot.Partitions.SelectMany(x => x.LogicalDisks).Select(x => $"{x.DeviceID} {x.FileSystem}")));
            Assert.Equal("GPT", boot.Type);
            Assert.Equal("Installable File System", storage.Drives[0].Type);
            Assert.Equal("466 GB", storage.Boot_Size_String);
            Assert.Equal("200 GB", storage.Boot_FreeSpace_String);

            // A system drive on no listed drive leaves no boot device, and the Windows 11 check still runs.
            var info = Machine("current.xml", ("Win32_OperatingSystem", "SystemDrive", "Z:"));
            Assert.Null(info.Storage.BootDevice);
            Assert.False(info.Win11Compat.Comparisons.Single(x => x.Title == "Partition").ValueReached);
        }

        [Fact]
        public void Tpm_VersionIsTheFirstEntryOfSpecVersion()
        {
            var tpm = Machine("current.xml").TPM;
            Assert.True(tpm.IsPresent);
            Assert.True(tpm.IsReady);
            // Decimal equality ignores scale, so a parsed 2 would match 2.0m here as well.
            Assert.Equal(new[] { 2.0m }, tpm.Versions);
            Assert.True(tpm.W11_Compatible);

            // A TPM 1.2 reports "1.2, 2, 3": its spec level and revision are no versions.
            tpm = Machine("older.xml").TPM;
            Assert.True(tpm.IsPresent);
            Assert.False(tpm.IsReady);
            Assert.Equal(new[] { 1.2m }, tpm.Versions);
            Assert.False(tpm.W11_Compatible);
        }

        [Fact]
        public void Cpu()
        {
            var cpu = Machine("current.xml").CPU;

            Assert.Equal("Intel Core i5-1135G7", cpu.Name);
            // CpuInfo converts MaxClockSpeed unchanged, so this is the repository's MHz value with
            // no rounding.
            Assert.Equal(2419, cpu.CPU_Clock);
            Assert.Equal(4, cpu.CPU_Cores_Physical);
        }

        [Theory]
        [InlineData("Intel(R) Core(TM) i7-8700 CPU @ 3.20GHz", "Intel Core i7-8700")]
        [InlineData("AMD Ryzen 7 3700X 8-Core Processor", "AMD Ryzen 7 3700X")]
        [InlineData("AMD Ryzen 5 3500U with Radeon Vega Mobile Gfx", "AMD Ryzen 5 3500U")]
        [InlineData("Intel(r)  Pentium(tm) Silver N5000 w/ UHD Graphics", "Intel Pentium Silver N5000")]
        public void Cpu_NameTakesTheListsForm(string wmiName, string name)
        {
            // The raw name is placed in the repository because the cleanup is private and only
            // reached through the CpuInfo constructor.
            Assert.Equal(name, Machine("current.xml", ("Win32_Processor", "Name", wmiName)).CPU.Name);
        }

        [Fact]
        public void Win11_OlderMachine()
        {
            var compat = Machine("older.xml").Win11Compat;

            Assert.Equal(new bool?[] { false, false, false, true, null, false, false, false },
                compat.Comparisons.Take(8).Select(x => x.ValueReached));
            // BasedOn.Title is read without a null check, so every recommendation for this machine
            // must be tied to a comparison.
            Assert.Equal(new[] { "Prozessor", "Speicherplatz", "RAM", "TPM", "Boot Mode", "Secure Boot", "Partition" },
                compat.JALLAZO_Recommendations.Select(x => x.BasedOn.Title));
            Assert.EndsWith("(ACHTUNG: Bitte nur umstellen, falls ihr System UEFI unterstützt.)", compat.JALLAZO_Recommendations.Last().Text);
        }

        [Theory]
        [InlineData("19045", "Ihr Computer ist bereit für Windows 11!")]
        [InlineData("22000", "Sie haben bereits Windows 11.")]
        public void Win11_CurrentMachineWithUefiAndSecureBoot(string build, string recommendation)
        {
            var info = Machine("current.xml", ("Win32_OperatingSystem", "BuildNumber", build));
            info.BootMode = "UEFI";
            info.SecureBoot = true;

            // A fresh Win11_Compatibility is built so the comparisons see the BootMode and
            // SecureBoot values set just above.
            var compat = new Win11_Compatibility(info);

            // Assert.True on a bool? fails on null as well as false, so each of the first eight
            // must be met, not merely uncertain.
            Assert.All(compat.Comparisons.Take(8), x => Assert.True(x.ValueReached));
            // Assert.Single fails unless exactly one recommendation exists, then returns it for
            // the text check.
            Assert.StartsWith(recommendation, Assert.Single(compat.JALLAZO_Recommendations).Text);
        }

        [Fact]
        public void Win11_PerformanceAndGraphicsFailures()
        {
            var info = Machine("current.xml", ("Win32_Processor", "NumberOfCores", "1"));
            info.BootMode = "UEFI";
            info.SecureBoot = true;
            // The properties are found by name at run time, so renaming DX12 or WDDM breaks this
            // test only when it runs.
            typeof(SystemInfo).GetProperty("DX12").SetValue(info, false);
            typeof(SystemInfo).GetProperty("WDDM").SetValue(info, 1.3m);

            var compat = new Win11_Compatibility(info);

            // BasedOn?.Title allows recommendations with no comparison, which would show as null
            // in this expected order.
            Assert.Equal(new[] { "Prozessorleistung", "DirectX", "WDDM" }, compat.JALLAZO_Recommendations.Select(x => x.BasedOn?.Title));
        }

        [Fact]
        public void Win11_CpuSimilarByPrefix()
        {
            var similar = ("Win32_Processor", "Name", "AMD Ryzen 7 5700X3D 8-Core Processor");

            var compat = Machine("current.xml", similar).Win11Compat;
            Assert.Null(compat.Comparisons.Single(x => x.Title == "Prozessor").ValueReached);
            Assert.StartsWith("Ein ähnlicher Prozessor", compat.JALLAZO_Recommendations[0].Text);

            // As admin without TPM 2.0 the similar CPU is not met, and no CPU recommendation is added.
            compat = Machine("current.xml", similar, ("Win32_Tpm", "SpecVersion", "1.2, 2, 3")).Win11Compat;
            Assert.False(compat.Comparisons.Single(x => x.Title == "Prozessor").ValueReached);
            Assert.Equal(new[] { "TPM", "Boot Mode", "Secure Boot" }, compat.JALLAZO_Recommendations.Select(x => x.BasedOn.Title));
            Assert.DoesNotContain(compat.JALLAZO_Recommendations, x => x.Text.Contains("Prozessor"));
        }

        [Theory]
        [InlineData("8589934592", true)]
        [InlineData("4294967296", null)]
        [InlineData("3221225472", false)]
        public void Win11_RamBounds(string totalPhysicalMemory, bool? reached)
        {
            var compat = Machine("current.xml", ("Win32_ComputerSystem", "TotalPhysicalMemory", totalPhysicalMemory)).Win11Compat;

            Assert.Equal(reached, compat.Comparisons.Single(x => x.Title == "RAM").ValueReached);
            // A RAM recommendation is expected whenever RAM is not met, including the uncertain
            // null case.
            Assert.Equal(reached != true, compat.JALLAZO_Recommendations.Any(x => x.BasedOn?.Title == "RAM"));
        }
    }
}
