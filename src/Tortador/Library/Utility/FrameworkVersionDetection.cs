using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Tortador.Library.Utility
{
    /// <summary>
    /// Installed .NET Framework versions from the NET Framework Setup\NDP key, or the running
    /// runtime's version where that key holds none (as on Mono).
    /// </summary>
    public static class FrameworkVersionDetection
    {
        private const string NdpKeyName = @"SOFTWARE\Microsoft\NET Framework Setup\NDP";

        public static List<Version> InstalledFrameworkVersions
        {
            get
            {
                var versions = new List<Version>();
                using (RegistryKey ndp = Registry.LocalMachine.OpenSubKey(NdpKeyName))
                {
                    if (ndp != null)
                    {
                        foreach (string name in ndp.GetSubKeyNames())
                        {
                            if (!name.StartsWith("v"))
                                continue;

                            // v4 keeps its version under its Full subkey; older versions on the key itself.
                            using (RegistryKey key = ndp.OpenSubKey(name))
                            using (RegistryKey full = key.OpenSubKey("Full"))
                            {
                                Version version;
                                if (Version.TryParse((full ?? key).GetValue("Version") as string, out version))
                                    versions.Add(version);
                            }
                        }
                    }
                }

                if (versions.Count == 0)
                    versions.Add(Environment.Version);
                return versions;
            }
        }
    }
}
