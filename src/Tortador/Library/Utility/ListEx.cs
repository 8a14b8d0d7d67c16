namespace Tortador.Library.Utility
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Text;

	/// <summary>
	///     List Extensions.
	/// </summary>
	public static class ListEx
	{
		/// <summary>
		/// Always returns a new list, even for null or single-item input, so callers may change the
		/// result freely.
		/// </summary>
		public static List<T> Distinct<T>(List<T> list)
		{
			if (IsNullOrEmpty(list))
			{
				return new List<T>();
			}

			if (list.Count == 1)
			{
				return new List<T>(list);
			}

			Collection<T> uniqueList = new Collection<T>();

			list.ForEach(
				delegate(T o)
					{
						// Uses the default equality of T; the first of each set of equal items is
						// kept, in input order.
						if (!uniqueList.Contains(o))
						{
							uniqueList.Add(o);
						}
					});

			return new List<T>(uniqueList);
		}

		public static List<string> Distinct(List<string> list, StringComparison comparison)
		{
			return Distinct(
				list,
				delegate(string s, string s1)
					{
						// Returns only 0 or -1, so this comparison serves equality tests alone and
						// cannot be used for sorting.
						return string.Equals(s, s1, comparison) ? 0 : -1;
					});
		}

		public static List<T> Distinct<T>(List<T> list, Comparison<T> comparison)
		{
			if (IsNullOrEmpty(list))
			{
				return new List<T>();
			}

			if (list.Count == 1)
			{
				return new List<T>(list);
			}

			List<T> uniqueList = new List<T>();

			list.ForEach(
				delegate(T o)
					{
						// Each item is checked against every kept item, so the cost grows with the
						// square of the count; DistinctHash avoids this when a key can be made.
						if (!uniqueList.Exists(delegate(T item) { return comparison(o, item) == 0; }))
						{
							uniqueList.Add(o);
						}
					});

			return new List<T>(uniqueList);
		}

		/// <summary>
		///     Distincts list of T using a hashing function
		/// </summary>
		/// <typeparam name="T">Element type</typeparam>
		/// <typeparam name="T_Key">Hash key type</typeparam>
		/// <param name="list">List of elements</param>
		/// <param name="getHash">Method that gets a hash from element type</param>
		/// <returns>List of distinct elements</returns>
		public static List<T> DistinctHash<T, T_Key>(List<T> list, GetHash<T, T_Key> getHash)
		{
			if (IsNullOrEmpty(list))
			{
				return new List<T>();
			}

			if (list.Count == 1)
			{
				return new List<T>(list);
			}

			List<T> outList = new List<T>();
			AddRangeDistinct(outList, list, getHash);

			return outList;
		}

		public static void AddRangeDistinct<T, T_Key>(List<T> list, IEnumerable<T> rangeToAdd, GetHash<T, T_Key> getHash)
		{
			AddRangeDistinct(list, rangeToAdd, getHash, null);
		}

		/// <summary>
		/// Returns the key map so a caller can pass it back on the next call and skip rehashing the
		/// list; only the first item per key is kept, in input order.
		/// </summary>
		public static Dictionary<T_Key, T> AddRangeDistinct<T, T_Key>(
			List<T> list,
			IEnumerable<T> rangeToAdd,
			GetHash<T, T_Key> getHash,
			Dictionary<T_Key, T> hashMap)
		{
			Dictionary<T_Key, T> uniqueList;
			T_Key nextHash;
			// When a map from an earlier call is passed, the existing items of list are not
			// rehashed; the map must already hold their keys, or items equal to them by key are
			// added again.
			if (hashMap == null)
			{
				uniqueList = new Dictionary<T_Key, T>();
				list.ForEach(
					delegate(T o)
						{
							T_Key hash = getHash(o);
							if (!uniqueList.ContainsKey(hash))
							{
								uniqueList.Add(hash, o);
							}
						});
			}
			else
			{
				uniqueList = hashMap;
			}

			// Keys are added as items are accepted, so duplicates inside rangeToAdd are dropped
			// too, not only those already in list.
			foreach (T item in rangeToAdd)
			{
				nextHash = getHash(item);
				if (!uniqueList.ContainsKey(nextHash))
				{
					list.Add(item);
					uniqueList.Add(nextHash, item);
				}
			}

			return uniqueList;
		}

		/// <summary>
		///     Subtracts <see cref="list1" /> -()- <see cref="list2" />
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list1"></param>
		/// <param name="list2"></param>
		/// <returns>
		///     Elements in list 1, not present in list 2
		/// </returns>
		public static List<T> Subtract<T>(List<T> list1, List<T> list2) where T : IComparable
		{
			// Every item of list1 is tested against all of list2, so duplicates in list1 are kept
			// if absent from list2.
			return new List<T>(list1.FindAll(currentList1Item => !list2.Exists(currentList2Item => currentList2Item.CompareTo(currentList1Item) == 0)));
		}

		/// <summary>
		///     Subtracts <see cref="enum1" /> -()- <see cref="enum2" />
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="enum1"></param>
		/// <param name="enum2"></param>
		/// <returns>
		///     Elements in list 1, not present in list 2
		/// </returns>
		public static List<T> Subtract<T>(IEnumerable<T> enum1, IEnumerable<T> enum2) where T : IComparable
		{
			List<T> list1 = new List<T>(enum1);
			List<T> list2 = new List<T>(enum2);

			return Subtract(list1, list2);
		}

		/// <summary>
		///     Subtracts <see cref="list1" /> -()- <see cref="list2" />
		/// </summary>
		/// <param name="list1"></param>
		/// <param name="list2"></param>
		/// <param name="comparison">
		///     Comparison to use to compare the two list objects
		/// </param>
		/// <returns>
		///     Elements in list 1, not present in list 2
		/// </returns>
		public static List<T> Subtract<T>(List<T> list1, List<T> list2, Comparison<T> comparison)
		{
			return new List<T>(list1.FindAll(currentList1Item => !list2.Exists(currentList2Item => comparison(currentList1Item, currentList2Item) == 0)));
		}

		/// <summary>
		///     Intersects <see cref="list1" /> + <see cref="list2" />
		/// </summary>
		/// <param name="list1"></param>
		/// <param name="list2"></param>
		/// <param name="comparison">
		///     Comparison to use to compare the two list objects
		/// </param>
		/// <returns>
		///     Elements in list 1, also present in list 2
		/// </returns>
		public static List<T> Intersect<T>(List<T> list1, List<T> list2, Comparison<T> comparison)
		{
			return new List<T>(list1.FindAll(currentList1Item => list2.Exists(currentList2Item => comparison(currentList1Item, currentList2Item) == 0)));
		}

		/// <summary>
		///     Unions items, without duplication
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list1"></param>
		/// <param name="list2"></param>
		/// <returns>Unioned list without duplication of items</returns>
		public static List<T> Union<T>(List<T> list1, List<T> list2) where T : IComparable
		{
			// The union is built in list2 itself, so the caller's list2 gains list1's extra items
			// and the returned list is that same object.
			List<T> unionedList = list2;
			List<T> itemsInList1NotInList2 = Subtract(list1, list2);
			unionedList.AddRange(itemsInList1NotInList2);

			return unionedList;
		}

		// Split list into lists of size.  Last list may have less items than size.

		public static List<List<T>> SplitIntoRangeLists<T>(List<T> source, int size)
		{
			if (size <= 0)
			{
				throw new ArgumentOutOfRangeException("size", "Size cannot be less than or equal to zero");
			}

			var list = new List<List<T>>();
			for (int i = 0; i < source.Count; i += size)
			{
				// Math.Min trims the last chunk: 10 items at size 4 give ranges of 4, 4 and 2.
				list.Add(source.GetRange(i, Math.Min(size, source.Count - i)));
			}

			return list;
		}

		public static T[][] SplitIntoRanges<T>(List<T> list, int size)
		{
			// Only zero is rejected here; a negative size is not checked, unlike
			// SplitIntoRangeLists.
			if (size == 0)
			{
				throw new ArgumentOutOfRangeException("size", "Size cannot be zero");
			}

			// Rounds up: 10 items at size 4 give 2, then 2*4 < 10 makes 3 chunks of 4, 4 and 2.
			int splitsNeeded = list.Count / size;
			if (splitsNeeded * size < list.Count)
			{
				splitsNeeded++;
			}

			var arrays = new T[splitsNeeded][];
			for (int i = 0; i < splitsNeeded; i++)
			{
				if (((i * size) + size) > list.Count)
				{
					int lastChunkSize = list.Count - (i * size);
					arrays[i] = list.GetRange(i * size, lastChunkSize).ToArray();
				}
				else
				{
					arrays[i] = list.GetRange(i * size, size).ToArray();
				}
			}

			return arrays;
		}
		public static string ToString<T>(T[] list, string delimiter)
		{
			return ToString(list, delimiter, null, null);
		}
		public static string ToString<T>(this ICollection<T> list, string delimiter)
		{
			return ToString(list, delimiter, null, null);
		}

		public static string ToString<T>(ICollection<T> list, string delimiter, string quotes)
		{
			return ToString(list, delimiter, quotes, quotes);
		}
		public static string ToString<T>(ICollection<T> list, string delimiter, string openQuotes, string closeQuotes)
		{
			if (IsNullOrEmpty(list))
			{
				return String.Empty;
			}
			// The capacity is only a starting size; the builder grows as text is appended.
			StringBuilder output = new StringBuilder(list.Count);

			bool first = true;
			foreach (T item in list)
			{
				// Every item but the first is preceded by the delimiter, also after a leading item
				// that renders as empty text.
				if (!first)
				{
					output.Append(delimiter);
				}
				first = false;
				if (item != null)
				{
					output.AppendFormat(@"{1}{0}{2}", item.ToString(), openQuotes, closeQuotes);
				}
				else
				{
					// Null items are written as the text null, wrapped in the same quotes as other
					// items.
					output.AppendFormat(@"{1}{0}{2}", "null", openQuotes, closeQuotes);
				}
			}

			return output.ToString();
		}

		public static List<TOutput> ConvertIf<T, TOutput>(IEnumerable<T> list, Converter<T, TOutput> converter, Predicate<T> predicate)
		{
			List<TOutput> output = new List<TOutput>();
			if (list == null) return output;

			foreach (T item in list)
			{
				if (predicate(item))
				{
					output.Add(converter(item));
				}
			}
			return output;
		}

		public static List<TOutput> ConvertDistinct<T, TOutput>(List<T> list, Converter<T, TOutput> converter)
		{
			List<TOutput> output = new List<TOutput>();

			foreach (T item in list)
			{
				var o = converter(item);
				// Contains makes this quadratic in the output count; the first converted value of
				// each kind is kept.
				if (!output.Contains(o))
				{
					output.Add(o);
				}
			}

			return output;
		}

		public static Pair<TOutput, TOutput> MinMax<T, TOutput>(List<T> list, Converter<T, TOutput> converter)
			where TOutput : IComparable
		{
			// Null or empty input gives null, not a pair, so callers must check before use.
			if (IsNullOrEmpty(list))
				return null;

			// Both seeds come from the first item, which the loop then visits again; this is
			// harmless for min and max.
			TOutput min = converter(list[0]);
			TOutput max = converter(list[0]);
			TOutput next;

			foreach (T item in list)
			{
				next = converter(item);
				min = next.CompareTo(min) < 0 ? next : min;
				max = next.CompareTo(max) > 0 ? next : max;
			}

			return new Pair<TOutput, TOutput>(min, max);
		}

		public static bool IsNullOrEmpty<T>(ICollection<T> list)
		{
			return (list == null || list.Count == 0);
		}

		/// <summary>
		/// Matches are collected first because removing while enumerating the list would throw.
		/// </summary>
		public static bool RemoveIf<T>(List<T> list, Predicate<T> predicate)
		{
			if (IsNullOrEmpty(list))
				return false;

			List<T> itemsToRemove = new List<T>();
			foreach (T item in list)
			{
				if (predicate(item))
					itemsToRemove.Add(item);
			}

			foreach (T item in itemsToRemove)
			{
				// Remove deletes the first equal item, so with duplicates all matching copies are
				// still removed, one per collected entry.
				list.Remove(item);
			}

			return itemsToRemove.Count > 0;
		}

		public static bool AreEqual<T>(List<T> list1, List<T> list2, Comparison<T> comparison)
		{
			// Two null lists count as equal here, but a single null list throws on Count.
			if (ReferenceEquals(list1, list2))
				return true;
			// Order matters: equal items in a different order make the lists unequal.
			if (list1.Count != list2.Count)
				return false;

			for (int i = 0; i < list1.Count; i++)
			{
				if (comparison(list1[i], list2[i]) != 0)
				{
					return false;
				}
			}

			return true;
		}

		#region Nested type: GetHash

		public delegate T_Key GetHash<T, T_Key>(T item);

		#endregion
	}
}
