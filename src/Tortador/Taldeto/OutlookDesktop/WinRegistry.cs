/*
 * Reads, writes and deletes registry values and keys under HKEY_CURRENT_USER or
 * HKEY_LOCAL_MACHINE, picking the hive from a numeric constant. Each public method maps that
 * constant to a .NET base key and passes it to a private overload of the same name, which opens
 * the subkey and does the work. Only reads apply the wow64 view flag, and only for
 * HKEY_LOCAL_MACHINE.
 */
using System;

namespace Tortador.Taldeto.OutlookDesktop
{
    /// <summary>
    /// Helpers for working with the registry.
    /// </summary>
    public class WinRegistry
    {
        /// <summary>
        /// The public methods compare hkey against these two values only, and any other value
        /// throws ArgumentException.
        /// </summary>
        public static uint HKEY_CURRENT_USER = 0x80000001;
        public static uint HKEY_LOCAL_MACHINE = 0x80000002;
        public static int REG_SUCCESS = 0;
        public static int REG_NOTFOUND = 2;
        public static int REG_ACCESSDENIED = 5;

        /// <summary>
        /// Registry view flags accepted as the wow64 argument; readString reads the HKLM view it names.
        /// </summary>
        public static int KEY_WOW64_32KEY = 0x0200;
        /// <summary>
        /// Only an exact match selects the 64-bit view; KEY_WOW64_32KEY or any other value, 0
        /// included, opens the 32-bit view.
        /// </summary>
        public static int KEY_WOW64_64KEY = 0x0100;

        public WinRegistry()
        {
        }

        /// <summary>
        /// Returns "" when the subkey is missing and null when the key exists but the value does
        /// not; under HKEY_CURRENT_USER, wow64 has no effect.
        /// </summary>
        public static string readString(uint hkey, string key, string ValueName, int wow64)
        {
            if (hkey == HKEY_LOCAL_MACHINE)
            {
                return readString(Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, wow64 == KEY_WOW64_64KEY ? Microsoft.Win32.RegistryView.Registry64 : Microsoft.Win32.RegistryView.Registry32), key, ValueName, wow64);
            }
            if (hkey == HKEY_CURRENT_USER)
            {
                return readString(Microsoft.Win32.Registry.CurrentUser, key, ValueName, wow64);
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Writes go through Registry.LocalMachine without applying wow64. The subkey must already
        /// exist, because it is opened rather than created.
        /// </summary>
        public static void writeString(uint hkey, string key, string fieldName, string fieldValue, int wow64)
        {
            if (hkey == HKEY_LOCAL_MACHINE)
            {
                writeString(Microsoft.Win32.Registry.LocalMachine, key, fieldName, fieldValue, wow64);
                return;
            }
            if (hkey == HKEY_CURRENT_USER)
            {
                writeString(Microsoft.Win32.Registry.CurrentUser, key, fieldName, fieldValue, wow64);
                return;
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Deletes the child key keyName under key, using the same hive dispatch as writeString.
        /// </summary>
        public static void deleteKey(uint hkey, string key, string keyName)
        {
            if (hkey == HKEY_LOCAL_MACHINE)
            {
                deleteKey(Microsoft.Win32.Registry.LocalMachine, key, keyName);
                return;
            }
            if (hkey == HKEY_CURRENT_USER)
            {
                deleteKey(Microsoft.Win32.Registry.CurrentUser, key, keyName);
                return;
            }

            throw new ArgumentException();
        }

        public static void deleteValue(uint hkey, string key, string valueName)
        {
            if (hkey == HKEY_LOCAL_MACHINE)
            {
                deleteValue(Microsoft.Win32.Registry.LocalMachine, key, valueName);
                return;
            }
            if (hkey == HKEY_CURRENT_USER)
            {
                deleteValue(Microsoft.Win32.Registry.CurrentUser, key, valueName);
                return;
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// The result starts as the empty string, so a missing subkey returns "". GetValue gives
        /// null for a missing value, and a value that is not a string makes the cast throw, which
        /// this catch does not handle.
        /// </summary>
        private static string readString(Microsoft.Win32.RegistryKey rootKey, string key, string fieldName, int wow64)
        {
            string ret = "";
            try
            {
                using (Microsoft.Win32.RegistryKey skey = rootKey.OpenSubKey(key))
                {
                    if (skey != null)
                    {
                        ret = (String)skey.GetValue(fieldName);
                    }
                }
            }
            catch (NullReferenceException)
            {
                // No such key
                TaldetoGlobal.logger.Error(string.Format("Rootkey={0} Key={1} fieldName={2} not found", rootKey, key, fieldName));
            }
            return ret;
        }

        /// <summary>
        /// Opens the subkey writable; SetValue creates the value or overwrites it, stored as a
        /// string.
        /// </summary>
        private static void writeString(Microsoft.Win32.RegistryKey rootKey, string key, string fieldName, string fieldValue, int wow64)
        {
            using (Microsoft.Win32.RegistryKey skey = rootKey.OpenSubKey(key, true))
                skey.SetValue(fieldName, fieldValue);
        }

        /// <summary>
        /// DeleteSubKey throws when keyName does not exist or still has child keys of its own.
        /// </summary>
        private static void deleteKey(Microsoft.Win32.RegistryKey rootKey, string key, string keyName)
        {
            using (Microsoft.Win32.RegistryKey skey = rootKey.OpenSubKey(key, true))
                skey.DeleteSubKey(keyName);
        }

        /// <summary>
        /// DeleteValue throws when valueName does not exist.
        /// </summary>
        private static void deleteValue(Microsoft.Win32.RegistryKey rootKey, string key, string valueName)
        {
            using (Microsoft.Win32.RegistryKey skey = rootKey.OpenSubKey(key, true))
                skey.DeleteValue(valueName);
        }
    }
}
