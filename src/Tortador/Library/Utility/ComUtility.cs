using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;

namespace Tortador.Library.Utility
{
    public static class ComUtility
    {

        /// <summary>
        /// https://stackoverflow.com/a/2524673
        /// </summary>
        /// <param name="obj">COM object to release</param>
        public static void ReleaseComObject(object obj)
        {
            // Null is a no-op.
            if (obj == null)
            {
                return;
            }

            try
            {
                // Any failure, such as a non-COM argument, is swallowed.
                Marshal.ReleaseComObject(obj);
            }
            catch { }
            finally
            {
                obj = null;
            }
        }
        /// <summary>
        /// Checks whether a GUID is registered as a COM class.
        /// </summary>
        /// <param name="guid">GUID as string</param>
        /// <returns>bool</returns>
        public static bool IsRegistered(string guid)
        {
            RegistryKey classesRoot = Registry.ClassesRoot;
            RegistryKey clsId = classesRoot.OpenSubKey("CLSID");

            if (clsId == null)
            {
                throw new TortadorException("Unable to open CLSID key.");
            }

            string[] ids = clsId.GetSubKeyNames();
            clsId.Close();
            // Exact, case-sensitive match, so guid must match the registry key name, braces and
            // letter case included.
            return Array.Exists(ids, id => id == guid);
        }
    }
}
