using System;
using System.Security.Principal;


namespace Ralsalio.Bootstrapper
{
    public static class Security
    {
        /// <summary>
        /// The UAC shield goes on the start buttons when the run will ask for elevation: on
        /// Windows with UAC (Vista and later) in a process that is not an administrator's.
        /// </summary>
        public static Boolean DisplayShield
        {
            get
            {
                return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6 &&
                       !new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
