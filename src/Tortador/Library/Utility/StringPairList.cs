/*
 * Keeps an ordered list of key/value string pairs, which Reflection.Serialize and
 * Reflection.Deserialize write to and read from a stream with no XML attribute overrides.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Tortador.Library.Utility
{
    [System.Serializable]
    public class StringPairList : List<StringPair>
    {
        /// <summary>
        /// Appends in call order; duplicate keys are kept as separate pairs.
        /// </summary>
        public void Add(string key, string value)
        {
            this.Add(new StringPair() { Key = key, Value = value });
        }

        public void Serialize(System.IO.Stream stream)
        {
            Reflection.Serialize(stream, this, (XmlAttributeOverrides)null);
        }

        public static StringPairList Deserialize(System.IO.Stream stream)
        {
            return Reflection.Deserialize<StringPairList>(stream);
        }
    }
}
