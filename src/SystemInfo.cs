/*
 * Collects hardware and firmware facts for one machine, mostly through WMI queries, and exposes
 * them as bindable properties for a Windows 11 readiness report. The constructor creates the OS,
 * TPM, RAM, CPU, storage and battery helpers. It then reads manufacturer, model, boot mode, BIOS
 * serial, graphics adapter and chassis type synchronously, and builds a first Win11_Compatibility
 * report. Slower checks run on a background task: Secure Boot through PowerShell when elevated,
 * then DirectX 12 and WDDM through a dxdiag text report. After each of those steps the report is
 * rebuilt on the UI dispatcher, so the view picks up the values that become known later.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace IxneLio.Model
{
    public class SystemInfo : ModelBase
    {

        /// <summary>
        /// The selected tab as handed over by the view; only ShowNeedsAdmin inspects it, and only
        /// as a TabItem.
        /// </summary>
        private object _Tab;
        private Win11_Compatibility _Win11Compat;

        /// <summary>
        /// Matches the values kernel32's GetFirmwareType writes, so the enum name can be shown
        /// directly; Max is an upper bound, not a firmware kind.
        /// </summary>
        private enum FirmwareType
        {
            Unknown,
            Bios,
            Uefi,
            Max
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GetFirmwareType(out FirmwareType firmwareType);

        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }

        /// <summary>
        /// Upper-cased firmware name such as UEFI or BIOS, or "?" when GetFirmwareType fails;
        /// Win11_Compatibility compares it with its UEFI goal.
        /// </summary>
        public string BootMode { get; set; }
       
        /// <summary>
        /// Null until the elevated check gives a clear answer; it stays null without admin rights,
        /// on any failure, or when the output is neither true nor false.
        /// </summary>
        private bool? _SecureBoot;

        public bool? SecureBoot {
            get
            { return _SecureBoot; }
            set
            {
                _SecureBoot = value;
                OnPropChanged("SecureBoot");
            }
        }


        /// <summary>
        /// Both are written only by the background dxdiag parse and raise no change notification,
        /// so the view sees them through the rebuilt Win11Compat. Null means not yet known; after
        /// the parse DX12 is true or false and WDDM is a version or 0.
        /// </summary>
        public bool? DX12 { get; private set; }
        public decimal? WDDM { get; private set; }

        /// <summary>
        /// True only when the process is not elevated and the selected tab is a TabItem whose
        /// string header is exactly "Windows 11"; any other tab or a non-string header gives false.
        /// </summary>
        public bool ShowNeedsAdmin
        {
            get
            {
                return Admin == false && Tab is TabItem tabItem && tabItem.Header as string == "Windows 11";
            }
        }

        public object Tab 
        {
            get
            {
                return _Tab;
            }
            set
            {
                _Tab = value;
                OnPropChanged("Tab");
                // ShowNeedsAdmin is computed from Tab, so each Tab change must also announce it.
                OnPropChanged("ShowNeedsAdmin");
            }
        }

        public BatteryInfo Battery { get; set; }
        public OsInfo OS { get; set; }

        public TpmInfo TPM { get; set; }

        public CpuInfo CPU { get; set; }


        public RamInfo RAM { get; set; }
        public string GPU { get; set; }

        public StorageInfo Storage { get; set; }
        public DeviceType DeviceType { get; set; } = DeviceType.Unbekannt;


        /// <summary>
        /// Evaluated once when the object is created; every admin-dependent check here and in
        /// Win11_Compatibility reads this single value.
        /// </summary>
        public bool Admin { get; } = Globals.IsRunningAsAdministrator();

        public SystemInfo()
        {
            this.OS = new OsInfo();
            this.TPM = new TpmInfo();
            this.RAM = new RamInfo();
            this.CPU = new CpuInfo();
            this.Storage = new StorageInfo();
            this.Battery = new BatteryInfo();



            //get the device name
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
            {
                // Only the first Win32_ComputerSystem row is used, and a missing manufacturer or
                // model becomes "?".
                foreach (var obj in searcher.Get())
                {
                    this.Manufacturer = obj["Manufacturer"]?.ToString() ?? "?";
                    this.Model = obj["Model"]?.ToString() ?? "?";

                    FirmwareType firmwareType;
                    // The firmware query does not depend on the WMI row. For example, a UEFI
                    // machine yields the enum value Uefi, which ToUpper turns into UEFI.
                    this.BootMode = (GetFirmwareType(out firmwareType) ? firmwareType.ToString() : "?").ToUpper();

                    break;
                }
            }

            //get the device serial number
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS"))
            {
                foreach (var obj in searcher.Get())
                {
                    this.SerialNumber = obj["SerialNumber"]?.ToString() ?? "?";

                    break;
                }
            }

            // get the graphics card
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
            {
                foreach (var obj in searcher.Get())
                {
                    // Adapters without a VideoModeDescription are skipped, and the first one that
                    // has one supplies the name; if none qualifies, GPU stays null.
                    if (obj["VideoModeDescription"] != null)
                    {
                        this.GPU = obj["Name"]?.ToString() ?? "?";
                        break;
                    }
                }
            }

            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SystemEnclosure"))
            {
                foreach (var obj in searcher.Get())
                {
                    if (obj["ChassisTypes"] != null)
                    {
                        var chassisTypes = (ushort[])obj["ChassisTypes"];

                        // An enclosure can report several chassis types, and they are checked in
                        // order. Types 5 and 12 leave DeviceType unset, so the loop moves on to
                        // the next entry.
                        foreach (var chassisType in chassisTypes)
                        {
                            switch (chassisType)
                            {
                                case 3: this.DeviceType = DeviceType.Desktop; break; // "Desktop";
                                case 4: this.DeviceType = DeviceType.Desktop; break; // "Low Profile Desktop";
                                case 6: this.DeviceType = DeviceType.Desktop; break; // "Mini Tower";
                                case 7: this.DeviceType = DeviceType.Desktop; break; // "Tower";
                                case 8: this.DeviceType = DeviceType.Notebook; break; // "Portable";
                                case 9: this.DeviceType = DeviceType.Notebook; break; // "Laptop";
                                case 10: this.DeviceType = DeviceType.Notebook; break; // "Notebook";
                                case 11: this.DeviceType = DeviceType.Handheld; break; // "Handheld";
                                case 13: this.DeviceType = DeviceType.AIO; break; // "All-in-One";
                                case 5: break; // "Pizza Box";
                                case 12: break; // "Docking Station";
                                case 30: this.DeviceType = DeviceType.Tablet; break; // "Tablet";
                            }
                            // The first recognised type wins. For example, the array 12, 10 skips
                            // the docking station and settles on Notebook.
                            if (this.DeviceType != DeviceType.Unbekannt)
                                break;
                        }
                    }
                    if (this.DeviceType != DeviceType.Unbekannt)
                        break;
                }
            }



            // The constructor does not await this task; its results reach the UI only through the
            // Dispatcher.Invoke calls inside it.
            Task.Run(async () =>
            {


                #region SecureBoot

                try
                {
                    if (this.Admin)
                    {
                        ProcessStartInfo psi = new ProcessStartInfo
                        {
                            FileName = "powershell",
                            Arguments = "-Command \"Confirm-SecureBootUEFI\"",
                            RedirectStandardOutput = true,
                            UseShellExecute = false,
                            CreateNoWindow = true
                        };

                        string output;
                        using (Process process = Process.Start(psi))
                        {
                            // Output is read to the end before WaitForExit and then trimmed, so a
                            // trailing newline does not spoil the comparison below.
                            output = process.StandardOutput.ReadToEnd().Trim();
                            process.WaitForExit();
                        }

                        // SecureBoot raises a property change, so it is assigned on the UI thread.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (output.Equals("true", StringComparison.OrdinalIgnoreCase))
                            {
                                this.SecureBoot = true;
                            } else if (output.Equals("false", StringComparison.OrdinalIgnoreCase))
                            {
                                this.SecureBoot = false;
                            } else
                            {
                                this.SecureBoot = null;
                            }
                        }));
                    }
                }
                catch
                {
                    // ignore
                }
                // Rebuilt even when the Secure Boot check failed or was skipped, so the report
                // reflects it before the slower dxdiag step starts.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.Win11Compat = new Win11_Compatibility(this);
                }));
                #endregion SecureBoot

                #region DX12 & WDDM
                try
                {
                    // The tick count gives each report file a unique name under a tool folder in
                    // the temp path.
                    string tempFolder = Path.Combine(Path.GetTempPath(), "ipcsystool");

                    string dxoutput_file = Path.Combine(tempFolder, $"dxdiag_{DateTime.Now.Ticks}.report");
                    Directory.CreateDirectory(tempFolder);

                    // dxdiag /t writes a plain-text report to the given file; the path is quoted
                    // because temp paths can contain spaces.
                    ProcessStartInfo startInfo = new ProcessStartInfo()
                    {
                        FileName = "dxdiag",
                        Arguments = "/t \"" + dxoutput_file + "\"",
                        UseShellExecute = false,
                        CreateNoWindow = true

                    };

                    try
                    {
                        Regex regex_versionline = new Regex(@"^(\s+)?Feature Levels:(.*)", RegexOptions.Compiled);
                        Regex regex_dmline = new Regex(@"^(\s+)?Driver Model:(.*)", RegexOptions.Compiled);

                        using (var process = Process.Start(startInfo))
                        {
                            process.WaitForExit();

                            await Task.Delay(1000);


                            // A missing or unreadable report throws here and the parse is skipped;
                            // the fallbacks after the catch then set DX12 to false and WDDM to 0.
                            string[] lines = File.ReadAllLines(dxoutput_file);
                            try
                            {
                                // A failed delete is ignored and leaves the file in the temp
                                // folder.
                                File.Delete(dxoutput_file);
                            }
                            catch
                            {
                            }

                            // Feature level and driver model lines count only after the Display
                            // Devices heading has been seen, so matches in earlier sections are
                            // ignored.
                            bool ok_DisplayDevices = false;

                            foreach (var line in lines)
                            {
                                if (line == "Display Devices")
                                {
                                    ok_DisplayDevices = true;
                                }

                                // fetch secondary display values
                                if (line.Trim().StartsWith("Card name") || line.StartsWith("----"))
                                {
                                    // Each new card block or separator discards any partial
                                    // values, so the break below fires only when both values come
                                    // from the same block.
                                    DX12 = null;
                                    WDDM = null;
                                }

                                if (ok_DisplayDevices == true)
                                {
                                    if (DX12 == null)
                                    {
                                        var match1 = regex_versionline.Match(line);
                                        if (match1.Success && match1 != null)
                                        {
                                            if (match1.Groups[2]?.Value != null)
                                            {
                                                var fl = match1.Groups[2].Value.Split(',').Select(x => x.Trim());
                                                // Example: "Feature Levels:12_1,12_0,11_1" splits
                                                // into trimmed items, 12_1 matches, and DX12 becomes
                                                // true. A list with no 12_x level leaves DX12 null
                                                // for that block.
                                                if (fl.Any(x => x == "12_2" || x == "12_1" || x == "12_0"))
                                                {
                                                    DX12 = true;
                                                    // done here?
                                                    if (DX12 != null && WDDM != null) break;
                                                }
                                            }
                                        }
                                    }
                                    if (WDDM == null)
                                    {
                                        var match2 = regex_dmline.Match(line);
                                        if (match2.Success && match2 != null)
                                        {
                                            if (match2.Groups[2]?.Value != null)
                                            {
                                                string dmraw = match2.Groups[2].Value.Trim();
                                                if (dmraw.StartsWith("WDDM"))
                                                {
                                                    // Example: the captured text " WDDM 3.1" trims to
                                                    // "WDDM 3.1", and Substring(4) leaves " 3.1". The
                                                    // invariant-culture parse allows the leading space
                                                    // and gives 3.1. Text that fails to parse leaves
                                                    // WDDM null.
                                                    if (decimal.TryParse(dmraw.Substring(4), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal result))
                                                    {
                                                        WDDM = result;
                                                        // done here?
                                                        if (DX12 != null && WDDM != null) break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }catch (Exception)
                    {
                        // ignore
                    }

                    // A value still unknown after the parse or after a failure becomes definite:
                    // DX12 false, and WDDM 0, which fails the 2.0 check.
                    if (DX12 == null)
                    {
                        DX12 = false;
                    }
                    if (WDDM == null)
                    {
                        WDDM = 0;
                    }

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Win11Compat = new Win11_Compatibility(this);
                    }));
                }
                catch
                {

                }
                #endregion DX12 & WDDM

            }
            );

            // Built synchronously so Win11Compat is set when the constructor returns; background
            // values still null appear as pending or unknown in it.
            this.Win11Compat = new Win11_Compatibility(this);
        }

        public Win11_Compatibility Win11Compat {
            get
            {
                return  _Win11Compat; 
            }
            set
            {
                _Win11Compat = value;
                OnPropChanged("Win11Compat");
            }
        }
    }

    /// <summary>
    /// Reads the OS caption, version and build number once in its constructor. Any WMI failure is
    /// swallowed, leaving Name and Version null and BuildNumber 0.
    /// </summary>
    public class OsInfo
    {
        public string Name { get; private set; } // e.g. "Microsoft Windows 11 Pro"
        public Version Version { get; private set; }
        public int BuildNumber { get; private set; }


        public string FullName { get { return $"{Name} (Build {BuildNumber})"; } }

        /// <summary>
        /// checks if build is less than 22000
        /// </summary>
        public bool UnderWin11 { get
            {
                // 22000 is the first Windows 11 build, so 19045 gives true and 22631 gives false;
                // a build left at 0 after a failed query also gives true.
                return BuildNumber < 22000; 
            }
        }

        public OsInfo()
        {
            try
            {
                // gets the OS name
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    // The loop has no break, so if several rows came back, the last one would win.
                    foreach (var obj in searcher.Get())
                    {
                        Name = (string)obj["Caption"];
                        Version = new Version((string)obj["Version"] ?? "0.0.0.0");
                        BuildNumber = int.TryParse((string)obj["BuildNumber"] ?? "0", System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out int iBuild) ? iBuild : 0; 
                    }
                }


            }
            catch
            {
                // ignore
            }
        }
    }




}
