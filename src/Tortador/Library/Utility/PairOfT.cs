/*
 * Gives the two-type Pair a one-type form in which key and value share the same type.
 */
using System;
using System.Diagnostics;

namespace Tortador.Library.Utility {
	[Serializable]
	[DebuggerDisplay("Key = {Key}  Value = {Value}")]
	public class Pair<T> : Pair<T, T> {
		public Pair() { }
		public Pair(T key, T value) : base(key, value) { }
	}
}
