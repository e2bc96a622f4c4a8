using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;

namespace IxneLio.Model
{
    /// <summary>
    /// Encapsulates TPM-related information.
    /// </summary>
    public class TpmInfo
    {
        /// <summary>
        /// Determines if the TPM is present on the system.
        /// </summary>
        public bool IsPresent { get; private set; }

        /// <summary>
        /// Determines if the TPM is enabled.
        /// </summary>
        public bool IsEnabled { get; private set; }

        /// <summary>
        /// Determines if the TPM is active.
        /// </summary>
        public bool IsActivated { get; private set; }

        /// <summary>
        /// Determines if the TPM is owned by anyone.
        /// </summary>
        public bool IsOwned { get; private set; }

        /// <summary>
        /// The supported versions.
        /// </summary>
        private List<decimal> _Versions;

        /// <summary>
        /// Determines supported TPM versions.
        /// </summary>
        public List<decimal> Versions
        {
            get => _Versions;
            private set
            {
                _Versions = value;
                // Setting Versions also recomputes W11_Compatible, so the flag cannot drift from
                // the list; a null list counts as not compatible.
                W11_Compatible = value != null && value.Any(x => x >= 2); // Anything >= 2 is supports the minimum requirement
            }
        }

        /// <summary>
        /// Determines if the TPM version is sufficient for Windows 11.
        /// </summary>
        public bool W11_Compatible { get; private set; }

        /// <summary>
        /// Determines if the TPM is enabled and activated
        /// </summary>
        public bool IsReady
        {
            // Ownership plays no part in readiness.
            get { return IsEnabled && IsActivated; }
        }

        public TpmInfo()
        {
            // Any query or cast failure is swallowed, leaving the values read so far and the rest
            // at their defaults.
            try
            {
                // The query runs only with administrator rights; otherwise every flag stays false
                // and Versions stays null.
                if (Globals.IsRunningAsAdministrator())
                {
                    using (ManagementObjectSearcher searcher =
                                   new ManagementObjectSearcher(@"root\CIMV2\Security\MicrosoftTpm", 
                                   $"SELECT * FROM Win32_Tpm"))
                    {
                        foreach (ManagementObject info in searcher.Get())
                        {
                            IsEnabled = (bool)info["IsEnabled_InitialValue"];
                            IsActivated = (bool)info["IsActivated_InitialValue"];
                            IsOwned = (bool)info["IsOwned_InitialValue"];
                            // SpecVersion is "version, spec level, spec revision", e.g.
                            // "2.0, 0, 1.16" or "1.2, 2, 3"; only its first entry is a TPM version,
                            // so "1.2, 2, 3" gives 1.2. An entry that fails to parse becomes 0.
                            Versions = ((string)(info["SpecVersion"] ?? "")).Split(',').Take(1).
                                Select(x => decimal.TryParse(x, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal val) ? val : 0).
                                OrderByDescending(x => x).
                                ToList();
                            IsPresent = true;
                            // Only the first Win32_Tpm instance is read; IsPresent is set last, so
                            // a failed cast leaves it false.
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
