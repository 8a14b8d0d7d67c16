using System;
using Microsoft.Win32;

namespace Tortador.Library.Utility
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Sets valueName under key of hive, creating the key when missing. Returns false when
        /// the write fails.
        /// </summary>
        public static bool WriteRegistry(RegistryHive hive, string key, string valueName, RegistryValueKind kind, object value)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
                using (RegistryKey subKey = baseKey.CreateSubKey(key))
                {
                    subKey.SetValue(valueName, value, kind);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
