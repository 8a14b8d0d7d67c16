using System;
using System.IO;
using System.Xml.Serialization;

namespace Tortador.Library.Utility
{
    /// <summary>
    /// XML serialization helpers and the product version.
    /// </summary>
    public static class Reflection
    {
        private const string classname = "Reflection";

        public delegate void LogAction(string classname, string methodname, string format, params object[] args);
        public delegate void LogActionError(string classname, string methodname, string message, Exception ex);

        public static LogAction Logger = null;
        public static LogActionError LoggerError = null;

        public static string ProductVersion
        {
            get { return Assemblies.ProductVersion; }
        }

        /// <summary>
        /// Writes instance as XML of its runtime type; overrides may be null.
        /// </summary>
        public static void Serialize(Stream stream, object instance, XmlAttributeOverrides overrides)
        {
            new XmlSerializer(instance.GetType(), overrides).Serialize(stream, instance);
        }

        /// <summary>
        /// Reads a T written by Serialize. A failure is logged and rethrown.
        /// </summary>
        public static T Deserialize<T>(Stream stream)
        {
            try
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            catch (Exception ex)
            {
                if (LoggerError != null)
                    LoggerError(classname, "Deserialize", ex.Message, ex);
                throw;
            }
        }
    }
}
