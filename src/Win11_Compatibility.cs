/*
 * Turns a SystemInfo snapshot into a Windows 11 readiness report: ten comparisons of a current
 * value against a goal, plus an ordered list of recommendations. The constructor loads two
 * embedded processor lists, then fills each ComparisonInfo. ValueReached is tri-state: true means
 * met, false means not met, null means uncertain or still pending. A second pass reads those
 * states, may tighten the CPU result, and collects hints, putting an admin hint first and adding a
 * closing message when only a CPU hint or none remains. SystemInfo builds a fresh instance after
 * each background probe, so everything here is recomputed each time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace IxneLio.Model
{
    public class Win11_Compatibility
    {

        /// <summary>
        /// Minimums in GB, MHz and physical cores. RAM is the hard floor, while 8 GB is used
        /// separately below as the recommended amount.
        /// </summary>
        private const int RAM = 4;
        private const int CPU_CLOCK = 1000;
        private const int CPU_CORES = 2;
        private const string BOOTMODE = "UEFI";
        private const string PARTITION_TYPE = "GPT";

        /// <summary>
        /// Required free space on the boot volume and required total size, both in GB.
        /// </summary>
        private const int FREESPACE = 64;
        private const int MINSPACE = 64;


        /// <summary>
        /// Topic links handed to comparisons and recommendations through InfoUrl or Url.
        /// </summary>
        public static readonly string INFO_URL_TPM = "https://youtu.be/6Fwj3Bzy2KI?t=53";
        public static readonly string INFO_URL_SPECS = "https://support.microsoft.com/de-de/windows/86c11283-ea52-4782-9efd-7674389a7ba3";
        public static readonly string INFO_URL_SPECS_STORAGE = "https://youtu.be/6Fwj3Bzy2KI?t=131";
        public static readonly string INFO_URL_SPECS_PROC_PERF = "https://youtu.be/6Fwj3Bzy2KI?t=198";
        public static readonly string INFO_URL_SPECS_PROC_RAM = "https://youtu.be/6Fwj3Bzy2KI?t=160";
        public static readonly string INFO_SECUREBOOT = "https://youtu.be/6Fwj3Bzy2KI?t=232";
        public static readonly string INFO_PARTITION_TYPE = "https://youtu.be/6Fwj3Bzy2KI?t=232";
        public static readonly string INFO_GFX = "https://support.microsoft.com/de-de/windows/systemanforderungen-für-windows-11-86c11283-ea52-4782-9efd-7674389a7ba3#ID0EHBJ-button";

        public List<ComparisonInfo> Comparisons { get; set; }
        /// <summary>
        /// Ordered hints for the user; when an admin hint is needed, it sits at index 0.
        /// </summary>
        public List<JALLAZO_Recommendation> JALLAZO_Recommendations { get; set; }
        public bool ShowBuyLink { get; set; } = false;

        /// <summary>
        /// One processor name per embedded-list line, used for both exact and prefix matching.
        /// </summary>
        public List<string> CompatibleProcessorsIntel { get; set; }
        public List<string> CompatibleProcessorsAMD { get; set; }

        public Win11_Compatibility(SystemInfo info)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            // The text is split on Environment.NewLine with empty entries kept, so each line of
            // the embedded file becomes one list entry.
            using (Stream stream = assembly.GetManifestResourceStream("IxneLio.compatible_processors_intel.txt"))
            using (StreamReader reader = new StreamReader(stream))
            {
                CompatibleProcessorsIntel = reader.ReadToEnd().Split(new string[] { Environment.NewLine }, StringSplitOptions.None).ToList();
            }
            using (Stream stream = assembly.GetManifestResourceStream("IxneLio.compatible_processors_amd.txt"))
            using (StreamReader reader = new StreamReader(stream))
            {
                CompatibleProcessorsAMD = reader.ReadToEnd().Split(new string[] { Environment.NewLine }, StringSplitOptions.None).ToList();
            }

            // Reached only when the TPM helper reports Windows 11 compatibility. Otherwise the
            // current-value text tells an elevated run that found no TPM 2.0 apart from a
            // non-elevated run that could not check.
            var TPM = new ComparisonInfo
            {
                Title = "TPM",
                DescShort = "TPM (Trusted Platform Module) ist ein Sicherheitschip, der kryptografische Schlüssel sicher speichert und zur Absicherung von Funktionen wie Geräteverschlüsselung und Systemstart beiträgt.",
                ValueCurrent = info.TPM.W11_Compatible ? "2.0" : info.Admin ? "TPM 2.0 nicht gefunden" : "Bitte als Admin ausführen",
                ValueGoal = "2.0",
                ValueReached = info.TPM.W11_Compatible,
                InfoUrl = INFO_URL_TPM
            };

            // Both conditions must hold. For example, 50 GB free on a 256 GB drive fails on free
            // space even though the size is enough.
            var HDD = new ComparisonInfo
            {
                Title = "Speicherplatz",
                DescShort = "Festplattenspeicherplatz (der Hauptfestplatte)",
                ValueCurrent = info.Storage.Boot_FreeSpace_String + " frei von " + info.Storage.Boot_Size_String,
                ValueGoal = $"{FREESPACE}GB frei von mindestens {MINSPACE}GB",
                ValueReached = (info.Storage.Boot_FreeSpace_GB >= FREESPACE && info.Storage.Boot_Size_GB >= MINSPACE),
                InfoUrl = INFO_URL_SPECS_STORAGE,
            };

            // An exact case-insensitive name match in either list gives true. Otherwise, a name
            // that starts with some list entry gives null, meaning a similar model, and anything
            // else gives false. Example: a list entry "X" and a CPU name "X @ 2.0GHz" give null.
            // InfoUrl picks the processor page by name prefix.
            var CPU = new ComparisonInfo
            {
                Title = "Prozessor",
                DescShort = "Ihr Prozessormodell - die meisten Modelle ab Q4 2017 werden unterstützt",
                ValueCurrent = info.CPU.Name,
                ValueGoal = $"Release ab Q4 2017 (64-bit)",
                ValueReached = (CompatibleProcessorsIntel.Contains(info.CPU.Name, StringComparer.OrdinalIgnoreCase) || 
                                CompatibleProcessorsAMD.Contains(info.CPU.Name, StringComparer.OrdinalIgnoreCase)) ? true : ((CompatibleProcessorsIntel.Any(x => info.CPU.Name.StartsWith(x)) || CompatibleProcessorsAMD.Any(x => info.CPU.Name.StartsWith(x))) ? (bool?)null : false),
                InfoUrl = GetRecommendedCPUs(info.CPU.Name)
            };

            // Clock and physical core count must both reach the minimum, so 2400 MHz with one core
            // fails; this comparison is never null.
            var CPUCores = new ComparisonInfo
            {
                Title = "Prozessorleistung",
                DescShort = "MHz (Megahertz) misst die Taktfrequenz eines Prozessors, also wie viele Millionen Zyklen er pro Sekunde ausführt, während Kerne die unabhängigen Verarbeitungseinheiten im Prozessor sind, die gleichzeitig Aufgaben bearbeiten können.",
                ValueCurrent = $"{info.CPU.CPU_Clock} MHz / {info.CPU.CPU_Cores_Physical} Kerne",
                ValueGoal = $"{CPU_CLOCK} MHz / {CPU_CORES} Kerne",
                ValueReached = (info.CPU.CPU_Clock >= CPU_CLOCK && info.CPU.CPU_Cores_Physical >= CPU_CORES),
                InfoUrl = INFO_URL_SPECS_PROC_PERF,
            };

            // Three outcomes: 8 GB or more is true, 4 GB up to below 8 GB is null (enough, but
            // below the recommendation), and under 4 GB is false. For example, 6 GB gives null and
            // triggers the upgrade hint below.
            var RAM = new ComparisonInfo
            {
                Title = "RAM",
                DescShort = "RAM (Random Access Memory) ist der Arbeitsspeicher eines Computers, in dem Daten temporär gespeichert werden, damit der Prozessor schnell darauf zugreifen kann.",
                ValueCurrent = info.RAM.FullName,
                ValueGoal = $"{Win11_Compatibility.RAM} GB",
                ValueReached = (info.RAM.CapacityGB >= 8 ? true : (info.RAM.CapacityGB >= Win11_Compatibility.RAM ? (bool?)null : false)),
                InfoUrl = INFO_URL_SPECS_PROC_RAM,
            };

            // Compared case-insensitively with UEFI; the "?" set when the firmware type is
            // unreadable fails.
            var BootMode = new ComparisonInfo
            {
                Title = "Boot Mode",
                DescShort = "Der Boot Mode legt fest, wie ein Computer beim Starten das Betriebssystem lädt – zum Beispiel über UEFI oder Legacy BIOS.",
                ValueCurrent = info.BootMode,
                ValueGoal = BOOTMODE,
                ValueReached = info.BootMode.Equals(BOOTMODE, StringComparison.OrdinalIgnoreCase),
                InfoUrl = INFO_SECUREBOOT,
            };

            // An unknown Secure Boot state, which includes every non-elevated run, counts as not
            // reached. The text distinguishes no admin, unknown, active and inactive.
            var SecureBoot = new ComparisonInfo
            {
                Title = "Secure Boot",
                DescShort = "Secure Boot ist eine Sicherheitsfunktion von UEFI, die nur das Starten von vertrauenswürdiger, digital signierter Software erlaubt, um Schadsoftware beim Systemstart zu verhindern.",

                ValueCurrent = !info.Admin ? "Bitte als Admin ausführen" : (!info.SecureBoot.HasValue ? "?" : (info.SecureBoot.Value ? "Aktiv" : "Inaktiv")),
                ValueGoal = "Aktiv",
                ValueReached = (info.SecureBoot.HasValue ? info.SecureBoot.Value : false),
                InfoUrl = INFO_SECUREBOOT,
            };

            // Without a boot device the current value is null and the comparison fails; the type
            // must equal GPT exactly, case-sensitively.
            var PartType = new ComparisonInfo
            {
                Title = "Partition",
                DescShort = "GPT (GUID Partition Table) ist ein modernes Partitionsschema, das größere Laufwerke unterstützt und mehr Partitionen ermöglicht als das ältere MBR-System.",
                ValueCurrent = info.Storage.BootDevice?.Type,
                ValueGoal = PARTITION_TYPE,
                ValueReached = (info.Storage.BootDevice?.Type == PARTITION_TYPE),
                InfoUrl = INFO_PARTITION_TYPE,
            };

            // DX12 passes through unchanged, so this comparison is null and shows the pending text
            // while dxdiag runs.
            var DXdiag = new ComparisonInfo
            {
                Title = "DirectX",
                DescShort = "DirectX ist eine von Microsoft entwickelte Schnittstelle, die die Kommunikation zwischen Software – vor allem Grafik-Anwendungen – und der Hardware, wie Grafikkarten und Soundkarten, ermöglicht.",
                ValueCurrent = info.DX12 == null ? "Wird geprüft..." : (info.DX12.Value ? "12" : "DX12 nicht gefunden"),
                ValueGoal = $"12",
                ValueReached = info.DX12,
                InfoUrl = INFO_GFX,
            };

            // Formatted with the invariant culture so the value shows with a dot, such as 3.1. It
            // passes at 2.0 or higher, so the 0 fallback from SystemInfo fails.
            var WDDM = new ComparisonInfo
            {
                Title = "WDDM",
                DescShort = "WDDM (Windows Display Driver Model) ist ein Treibermodell von Microsoft, das die Grafikleistung und Stabilität unter Windows verbessert, indem es eine moderne Kommunikation zwischen Betriebssystem und Grafikkarte ermöglicht",
                ValueCurrent = info.WDDM == null ? "Wird geprüft..." : info.WDDM.Value.ToString(System.Globalization.CultureInfo.InvariantCulture),
                ValueGoal = $"2.0",
                ValueReached = info.WDDM == null ? (bool?)null : info.WDDM >= 2.0m,
                InfoUrl = INFO_GFX,
            };

            // Set when TPM or Secure Boot cannot be judged without elevation; it yields a single
            // admin hint at the end instead of separate TPM and Secure Boot hints.
            var ShowNeedsAdminOption = false;

            var iRecoms = new List<JALLAZO_Recommendation>();

            // A similar-CPU result is kept only when TPM passed or the run is not elevated. An
            // elevated run without TPM downgrades it to false, and then no processor hint is
            // added, because the else-if below is not reached.
            if (CPU.ValueReached == null)
            {
                if (TPM.ValueReached == true || info.Admin == false) // best guess
                {
                    // Similar CPUs
                    iRecoms.Add(new JALLAZO_Recommendation(CPU)
                    {
                        Text = $"Ein ähnlicher Prozessor ist in der Kompatibilitätsliste. Könnte kompatibel sein.",
                        Url = GetRecommendedCPUs(CPU.ValueCurrent)
                    });
                }
                else
                {
                    CPU.ValueReached = false;
                }
            }
            else if (CPU.ValueReached != null && CPU.ValueReached.Value == false)
            {
                iRecoms.Add(new JALLAZO_Recommendation(CPU)
                {
                    Text = $"Der Prozessor befindet nicht in der Kompatibilitätsliste. (zumindest nicht zum Zeitpunkt des letzten Programmupdates)",
                    Url = GetRecommendedCPUs(CPU.ValueCurrent)
                });
            }

            if (CPUCores.ValueReached == false)
            {
                iRecoms.Add(new JALLAZO_Recommendation(CPUCores)
                {
                    Text = $"Der Prozessor ist zu schwach. Windows 11 benötigt mindestens {CPU_CLOCK} MHz und {CPU_CORES} Kerne.",
                    Url = INFO_URL_SPECS_PROC_PERF
                });
            }


            // Storage and RAM hints link to a parts search built from the URL-encoded manufacturer
            // and model; WebUtility.UrlEncode turns spaces into plus signs.
            if (HDD.ValueReached == false)
            {
                iRecoms.Add(new JALLAZO_Recommendation(HDD)
                {
                    Text = $"Ihr Speicher ist klein. Wir empfehlen eine größere Festplatte zu verbauen.",
                    Url = $"https://www.partsshop.example/advanced_search_result.php?keywords={WebUtility.UrlEncode(info.Manufacturer + " " + info.Model)}"
                });
            }


            // Null RAM (4 to under 8 GB) and false RAM (under 4 GB) get different wording but the
            // same search link.
            if (RAM.ValueReached == null)
            {
                iRecoms.Add(new JALLAZO_Recommendation(RAM)
                {
                    Text = $"Wir empfehlen den Arbeitsspeicher (RAM) für Windows 11 auf mindestens 8GB aufzurüsten.",
                    Url = $"https://www.partsshop.example/advanced_search_result.php?keywords={WebUtility.UrlEncode(info.Manufacturer + " " + info.Model)}"
                });
            } else if (RAM.ValueReached == false)
            {
                iRecoms.Add(new JALLAZO_Recommendation(RAM)
                {
                    Text = $"Der Arbeitsspeicher (RAM) wird nicht ausreichen. Wir empfehlen den RAM für Windows 11 auf mindestens 8GB aufzurüsten.",
                    Url = $"https://www.partsshop.example/advanced_search_result.php?keywords={WebUtility.UrlEncode(info.Manufacturer + " " + info.Model)}"
                });
            }



            // When TPM is null or false, elevated runs get a TPM hint; non-elevated runs only set
            // the admin flag, since the check could not run.
            if (TPM.ValueReached != true)
            {
                if (info.Admin == true)
                {
                    iRecoms.Add(new JALLAZO_Recommendation(TPM)
                    {
                        Text = $"Bitte aktivieren Sie TPM, falls vorhanden. Falls nicht, ist ihr Computer nicht Windows 11 kompatibel.",
                        Url = INFO_URL_TPM
                    });
                }
                else
                {
                    ShowNeedsAdminOption = true;
                }
            }

            // Any boot mode other than UEFI, including "?", gets the switch-to-UEFI hint.
            if (BootMode.ValueReached != true)
            {
                iRecoms.Add(new JALLAZO_Recommendation(BootMode)
                {
                    Text = $"Stellen Sie im BIOS von Legacy/CSM auf UEFI um.",
                    Url = INFO_SECUREBOOT
                });
            }
            // Same split as TPM: a Secure Boot hint when elevated, otherwise the admin flag.
            if (SecureBoot.ValueReached != true)
            {
                if (info.Admin == true)
                {
                    iRecoms.Add(new JALLAZO_Recommendation(SecureBoot)
                    {
                        Text = $"Stellen Sie sicher, dass Secure Boot im BIOS aktiviert ist.",
                        Url = INFO_SECUREBOOT
                    });
                }
                else
                {
                    ShowNeedsAdminOption = true;
                }

            }
            // The GPT hint gains an extra caution when the boot mode is not UEFI as well.
            if (PartType.ValueReached != true)
            {
                iRecoms.Add(new JALLAZO_Recommendation(PartType)
                {
                    Text = $"Stellen Sie das Boot-Laufwerk auf GPT um." + (BootMode.ValueReached != true ? " (ACHTUNG: Bitte nur umstellen, falls ihr System UEFI unterstützt.)" : ""),
                    Url = INFO_PARTITION_TYPE
                });
            }
            // While dxdiag still runs, DX12 and WDDM are null and no recommendation is added yet.
            if (DXdiag.ValueReached == false)
            {
                iRecoms.Add(new JALLAZO_Recommendation(DXdiag)
                {
                    Text = $"Die Grafikkarte unterstützt DirectX 12 nicht. Windows 11 benötigt eine Grafikkarte mit DirectX 12.",
                    Url = INFO_GFX
                });
            }
            // Only a known version below 2.0, including the 0 fallback, adds this hint.
            if (WDDM.ValueReached == false)
            {
                iRecoms.Add(new JALLAZO_Recommendation(WDDM)
                {
                    Text = $"Der Grafiktreiber unterstützt WDDM 2.0 nicht. Bitte aktualisieren Sie den Grafiktreiber.",
                    Url = INFO_GFX
                });
            }


            // Inserted at the front after all other hints are collected. Its Url holds the marker
            // RunAsAdmin instead of a web address, and its BasedOn is null.
            if (ShowNeedsAdminOption)
            {
                iRecoms.Insert(0, new JALLAZO_Recommendation(null)
                {
                    Text = $"Bitte starten Sie die Anwendung als Admin, um die Verfügbarkeit von TPM und Secure Boot zu prüfen.",
                    Url = "RunAsAdmin"
                });
            }

            // Exactly one hint, and that one based on the CPU comparison (matched by title), means
            // the processor list is the only obstacle, so an install-anyway video hint is
            // appended. A lone admin hint does not count, because its BasedOn is null.
            if (iRecoms.Count == 1 && iRecoms[0].BasedOn != null && iRecoms[0].BasedOn.Title == CPU.Title)
            {
                iRecoms.Add(new JALLAZO_Recommendation(null)
                {
                    Text = "In vielen Fällen funktioniert Windows 11 jedoch trotzdem. In diesem Video zeigen wir wie Sie Windows 11 auf eigene Gefahr installieren können.",
                    Url = "https://www.youtube.com/watch?v=JqES6hHaQ0w"
                });
            }
            else if (iRecoms.Count < 1)
            {
                // With no hints at all, the OS build decides: builds below 22000 get the ready
                // message, later builds get the already-on-Windows-11 message.
                if (info.OS.UnderWin11)
                {
                    iRecoms.Add(new JALLAZO_Recommendation(null)
                    {
                        Text = "Ihr Computer ist bereit für Windows 11!",
                        Url = "https://www.microsoft.com/de-de/software-download/windows11"
                    });
                }
                else
                {
                    iRecoms.Add(new JALLAZO_Recommendation(null)
                    {
                        Text = "Sie haben bereits Windows 11. Wir haben auch keine Kompatibilitäts-Empfehlungen mehr." + Environment.NewLine + "Besuchen Sie uns doch auf unserer Website 😁",
                        Url = "https://www.partsshop.example/"
                    });
                }
            }
            JALLAZO_Recommendations = iRecoms;
            // The comparison order is fixed, whatever hints were produced.
            Comparisons = new List<ComparisonInfo> { TPM, HDD, CPU, CPUCores, RAM, BootMode, SecureBoot, PartType, DXdiag, WDDM };
        }

        /// <summary>
        /// Picks one of three processor-list pages by case-insensitive name prefix, or a general
        /// processor requirements page for any other name; used for the CPU comparison's InfoUrl
        /// and for both CPU hints.
        /// </summary>
        private string GetRecommendedCPUs(string name)
        {
            if (name.StartsWith("INTEL", StringComparison.OrdinalIgnoreCase))
                return "https://learn.microsoft.com/en-us/windows-hardware/design/minimum/supported/windows-11-24h2-supported-intel-processors";
            if (name.StartsWith("AMD", StringComparison.OrdinalIgnoreCase))
                return "https://learn.microsoft.com/en-us/windows-hardware/design/minimum/supported/windows-11-24h2-supported-amd-processors";
            if (name.StartsWith("SNAPDRAGON", StringComparison.OrdinalIgnoreCase))
                return "https://learn.microsoft.com/en-us/windows-hardware/design/minimum/supported/windows-11-24h2-supported-qualcomm-processors";
            return "https://learn.microsoft.com/en-us/windows-hardware/design/minimum/windows-processor-requirements";
        }
    }
}
