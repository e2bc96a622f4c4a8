using System;
using System.Security.Principal;

namespace IxneLio.Model
{
    public static class Globals
    {
        /// <summary>
        /// Converts bytes to GB (1024³), rounded to the nearest whole GB.
        /// </summary>
        public static int ByteToGB(long bytes)
        {
            return (int)Math.Round(bytes / (1024d * 1024d * 1024d), MidpointRounding.AwayFromZero);
        }

        public static bool IsRunningAsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
