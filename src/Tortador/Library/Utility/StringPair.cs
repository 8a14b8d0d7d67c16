/*
 * Represents a string key and value that write themselves to XML as a "key" attribute plus element
 * text, and that sort case-insensitively by key and then by value.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Tortador.Library.Utility
{
    /// <summary>
    /// Class used for Serializable dictionaries
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Key = {Key}  Value = {Value}")]
    [XmlRoot("Pair")]
    public sealed class StringPair : Pair<string>, IXmlSerializable, IComparable
    {
        public StringPair() { }

        public StringPair(string key, string value) : this()
        {
            Key = key;
            Value = value;
        }
        XmlSchema IXmlSerializable.GetSchema()
        {
            // Returning null supplies no schema, so the XML shape is defined only by ReadXml and
            // WriteXml.
            return null;
        }

        /// <summary>
        /// Deserialize state
        /// </summary>
        /// <param name="reader">XML reader</param>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // The attribute must be read first, because ReadElementContentAsString consumes the
            // element and moves the reader past it.
            var key = reader.GetAttribute("key");
            var value = reader.ReadElementContentAsString();
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Serialize state
        /// </summary>
        /// <param name="writer">XML writer</param>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // For key "a" and value "b" in an element named Pair, this writes <Pair
            // key="a">b</Pair>.
            writer.WriteAttributeString("key", Key);
            writer.WriteValue(Value);
        }

        public int CompareTo(object obj)
        {
            var other = obj as StringPair;
            // Anything that is not a StringPair, null included, sorts before this pair.
            if (other == null) return -1;
            // Case is ignored, so keys "Email" and "email" tie and the values decide the order.
            var result = string.Compare(Key, other.Key, true);
            if (result != 0)
                return result;
            return string.Compare(Value, other.Value, true);
        }
    }
}
