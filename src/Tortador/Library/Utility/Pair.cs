/*
 * Holds a mutable key and value of any two types, set through the constructor or the virtual
 * properties; ToString renders the pair as "[key, value]".
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Tortador.Library.Utility
{
    [Serializable]
    [DebuggerDisplay("Key = {Key}  Value = {Value}")]
    public class Pair<TKey, TValue>
    {
        public Pair() { }

        public Pair(TKey key, TValue value) : this()
        {
            Key = key;
            Value = value;
        }

        public virtual TKey Key { get; set; }
        public virtual TValue Value { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append('[');
            // A null key or value prints as nothing, so a pair of null and 5 renders as "[, 5]".
            if (Key != null) sb.Append(Key.ToString());
            sb.Append(", ");
            if (Value != null) sb.Append(Value.ToString());
            sb.Append(']');
            return sb.ToString();
        }
    }
}
