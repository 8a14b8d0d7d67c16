/*
 * Reports the operating system's name, build and edition, plus OS and process bitness. The name,
 * build and edition are read once from the registry CurrentVersion key, and Environment.OSVersion
 * fills any value that is missing. The Details, BuildVersion and Edition getters each call Detect,
 * which returns at once after the first run because _details is then set. Logger and LoggerError
 * are optional hooks a caller assigns, and Detect calls them only when they are non-null.
 */
using System;
using Microsoft.Win32;

namespace Tortador.Library.Utility
{
    /// <summary>
    /// Operating system name, build and edition from the Windows CurrentVersion key, or from
    /// Environment where that key is absent (as on Mono). Read once, on first use.
    /// </summary>
    public static class OsVersionDetection
    {
        private const string classname = "OsVersionDetection";
        private const string CurrentVersionKeyName = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public delegate void LogAction(string classname, string methodname, string format, params object[] args);
        public delegate void LogActionError(string classname, string methodname, string message, Exception ex);

        public static LogAction Logger = null;
        public static LogActionError LoggerError = null;

        public class OsDetails
        {
            public string Name { get; internal set; }
        }

        private static OsDetails _details;
        private static string _buildVersion;
        private static string _edition;

        public static OsDetails Details
        {
            get { Detect(); return _details; }
        }

        public static string BuildVersion
        {
            get { Detect(); return _buildVersion; }
        }

        public static string Edition
        {
            get { Detect(); return _edition; }
        }

        public static bool IsOs64Bit
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        public static int ProcessBitness
        {
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, giving 32 or 64.
            get { return IntPtr.Size * 8; }
        }

        private static void Detect()
        {
            if (_details != null)
                return;

            string name = null, build = null, edition = null;
            // A failure while reading the registry is logged and swallowed, and any values read
            // before it are kept; the Environment fallbacks below fill the rest.
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CurrentVersionKeyName))
                {
                    if (key != null)
                    {
                        name = key.GetValue("ProductName") as string;
                        build = key.GetValue("CurrentBuildNumber") as string;
                        edition = key.GetValue("EditionID") as string;
                    }
                }
            }
            catch (Exception ex)
            {
                if (LoggerError != null)
                    LoggerError(classname, "Detect", ex.Message, ex);
            }

            // Each missing or non-string registry value falls back on its own; for example, no
            // EditionID gives the platform name, such as Win32NT.
            _buildVersion = build ?? Environment.OSVersion.Version.ToString();
            _edition = edition ?? Environment.OSVersion.Platform.ToString();
            _details = new OsDetails { Name = name ?? Environment.OSVersion.VersionString };

            if (Logger != null)
                Logger(classname, "Detect", "{0} {1} (Build: {2})", _details.Name, _edition, _buildVersion);
        }
    }
}
