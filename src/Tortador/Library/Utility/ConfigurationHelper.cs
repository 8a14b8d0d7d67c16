using System.Configuration;

namespace Tortador.Library.Utility
{
    public static class ConfigurationHelper
    {
        /// <summary>
        /// Reads a bool from appSettings; a missing or unparsable value gives defaultValue.
        /// </summary>
        public static bool AppSetting(string key, bool defaultValue)
        {
            bool value;
            return bool.TryParse(ConfigurationManager.AppSettings[key], out value) ? value : defaultValue;
        }
    }
}
