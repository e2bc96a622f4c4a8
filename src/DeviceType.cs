using System.Collections.Concurrent;
using System.Management;
using System.Security.Principal;
using System.Windows;

namespace IxneLio.Model
{
    public enum DeviceType
    {
        Desktop,
        Notebook,
        Tablet,
        AIO,
        Handheld,
        /// <summary>
        /// Fallback when the form factor cannot be classified.
        /// </summary>
        Unbekannt
    }
}
