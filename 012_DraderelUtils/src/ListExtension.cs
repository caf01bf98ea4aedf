/*
 * Extension helpers for lists, arrays and sequences: keying and mapping, chunking, joining into
 * text, combinatorics, position checks, shuffling and sorting. Most return new collections and
 * leave their input as it is, while Shuffle reorders the list it is given. Each Implode overload
 * turns elements into text through TextUtils.ToString, and the sequence overload hands off to the
 * list one. Part and Split both chunk by size but differ on empty input; SplitIntoParts,
 * SplitByAmount and SplitBySize work out a size and call one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Draderel.Utils
{
	public static class ListExtension
	{
		/// <summary>
		/// A later element with an equal key overwrites the earlier one, so ["ab", "ac"] keyed by
		/// first letter gives one entry holding "ac".
		/// </summary>
		public static Dictionary <K, V> Assoc <K, V> (this List <V> from, Func <V, K> identity)
		{
			Dictionary <K, V> to = new Dictionary <K, V>();

			from.ForEach(v =>
			{
				to[identity(v)] = v;
			});

			return to;
		}

		public static List <T> Map <F, T> (this List <F> from, Func <F, T> mapping) where F : class
		{
			List <T> to = new List <T>();

			from.ForEach(f =>
			{
				// Null elements are skipped, so the result can be shorter than the source; nulls
				// returned by mapping are kept.
				if (f != null)
				{
					to.Add(mapping(f));
				}
			});

			return to;
		}

		public static List <T> FlatMap <F, T> (this List <List <F>> from, Func <F, T> mapping) where F : class
		{
			List <T> to = new List <T>();

			from.ForEach(f =>
			{
				// Only null inner lists are skipped; unlike Map, null elements inside a list still
				// reach mapping.
				if (f != null)
				{
					f.ForEach(ff =>
					{
						to.Add(mapping(ff));
					});
				}
			});

			return to;
		}

		public static T Mapp <F, T> (this F from, Func <F, T> mapping) where F : class
		{
			return mapping(from);
		}

		/// <summary>
		/// Parts are consecutive copies of size elements, with a shorter last one: 7 items with
		/// size 3 give 3, 3 and 1. An empty list gives no parts. size is expected to be at least 1.
		/// </summary>
		public static List <List <T>> Part <T> (this List <T> list, int size)
		{
			List <List <T>> parts = new List <List <T>>();

			int i = 0;
			while (i < list.Count)
			{
				int l = Math.Min(list.Count - i, size);
				parts.Add(list.GetRange(i, l));
				i += l;
			}

			return parts;
		}
		
		public static List <List <T>> SplitIntoParts <T> (this List <T> list, int amount)
		{
			// Integer division plus one: 10 items and amount 3 give 10 / 3 + 1 = 4, so parts of 4,
			// 4 and 2. An amount below 2 counts as 1 and gives a single part.
			float takeAmount = list.Count / (amount > 1 ? amount : 1) + 1;

			return list.Part((int)takeAmount);
		}

		public static T[] Merge <T> (this T[] a, T[] b)
		{
			var c = new T[a.Length + b.Length];
			Array.Copy(a, c, a.Length);
			Array.Copy(b, 0, c, a.Length, b.Length);

			return c;
		}

		public static string Implode <T> (this T[] array)
		{
			StringBuilder builder = new StringBuilder();

			foreach (T value in array)
			{
				builder.Append(TextUtils.ToString(value));
			}

			return builder.ToString();
		}

		public static string Implode <T> (this T[] array, string delimiter)
		{
			StringBuilder builder = new StringBuilder();
			bool is_first = true;

			foreach (var value in array)
			{
				// The delimiter goes before every element but the first, so n elements get n - 1
				// delimiters.
				if (!is_first)
				{
					builder.Append(delimiter);
				}
				builder.Append(TextUtils.ToString(value));
				is_first = false;
			}

			return builder.ToString();
		}

		public static string Implode <T> (this IEnumerable <T> items, string delimiter)
		{
			// ToList makes this call the List overload below, with removeLastDelimiter false.
			return items.ToList().Implode(delimiter);
		}

		/// <summary>A changed copy of the set; the set itself stays as it is.</summary>
		public static HashSet <T> Update <T> (this HashSet <T> set, Action <HashSet <T>> update)
		{
			var copy = new HashSet <T> (set);
			update(copy);
			return copy;
		}

		public static string Implode <T> (this List <T> list)
		{
			StringBuilder builder = new StringBuilder();

			foreach (T value in list)
			{
				builder.Append(TextUtils.ToString(value));
			}

			return builder.ToString();
		}

		public static string Implode <T> (this List <T> list, string delimiter, bool removeLastDelimiter = false)
		{
			if (list.Count == 0)
			{
				return string.Empty;
			}

			StringBuilder builder = new StringBuilder();
			bool is_first = true;

			foreach (var value in list)
			{
				if (!is_first)
				{
					builder.Append(delimiter);
				}

				builder.Append(TextUtils.ToString(value));
				is_first = false;
			}

			var result = builder.ToString();
			// The join never adds a trailing delimiter, so this only fires when the last element's
			// text ends with it: ["a", "b,"] with "," gives "a,b,", cut at its last comma to
			// "a,b".
			if (removeLastDelimiter && result.EndsWith(delimiter))
			{
				result = result.Substring(0, result.LastIndexOf(delimiter));
			}

			return result;
		}

		/// <summary>
		/// One Random per thread, since System.Random is not safe for concurrent use; Shuffle uses
		/// it when no swap generator is passed.
		/// </summary>
		private static readonly System.Threading.ThreadLocal <Random> RandomThreadLocal = new System.Threading.ThreadLocal <Random>(() => new Random());

		public static long Combinations <T> (this List <List <T>> lists)
		{
			// Multiplies the inner list sizes: 2, 3 and 4 give 24, an empty outer list gives 1,
			// and any empty inner list gives 0.
			return lists.Aggregate((long)1, (current, list) => current * list.Count);
		}

		/// <summary>
		/// The first list varies slowest: [[1,2],[3,4],[5]] gives [1,3,5], [1,4,5], [2,3,5],
		/// [2,4,5]. Three or more lists recurse on all but the first; an empty outer list is
		/// returned itself.
		/// </summary>
		public static List <List <T>> CartesianProduct <T> (this List <List <T>> lists)
		{
			// If there are less than 2 collections then each element of a single collection is its own combination.
			if (lists.Count < 2)
				return lists.Count == 0 ? lists : lists[0].Select(e => new List <T> { e }).ToList();

			var result = new List <List <T>>();

			// Loop over the first element of  each list.
			var firstList = lists[0];

			if (lists.Count == 2)
			{
				foreach (T firstListElement in firstList)
				{
					foreach (T secondListElement in lists[1])
					{
						var list = new List <T>();
						list.Add(firstListElement);
						list.Add(secondListElement);
						result.Add(list);
					}
				}
			}
			else
			{
				// For each of the remaining lists
				var remainingLists = CartesianProduct(lists.GetRange(1, lists.Count - 1));

				foreach (T firstListElement in firstList)
				{
					foreach (List <T> remainingList in remainingLists)
					{
						var list = new List <T>();
						list.Add(firstListElement);
						list.AddRange(remainingList);
						result.Add(list);
					}
				}
			}

			return result;
		}

		public static bool IsLast <T> (this IEnumerable <T> items, T item)
		{
			// Compares by Equals, not by position: in [1, 2, 1] both IsFirst(1) and IsLast(1) are
			// true. A null end element gives false.
			var last = items.LastOrDefault();
			if (last == null)
			{
				return false;
			}

			return item.Equals(last);
		}
		public static bool IsFirst <T> (this IEnumerable <T> items, T item)
		{	
			var first = items.FirstOrDefault();
			if (first == null)
			{
				return false;
			}

			return item.Equals(first);
		}

		public static bool IsFirstOrLast <T> (this IEnumerable <T> items, T item)
		{
			return items.IsFirst(item) || items.IsLast(item);
		}

		public static void Shuffle <T> (this IList <T> list, int seed)
		{
			list.Shuffle(new Random(seed), new Random(seed));
		}

		public static void Shuffle <T> (this IList <T> list)
		{
			list.Shuffle(null, null);
		}

		public static void Shuffle <T> (this IList <T> list, Random swapRandom, Random pickRandom, int loops = 5)
		{
			//Fisher-Yates shuffle
			if (swapRandom == null)
			{
				swapRandom = RandomThreadLocal.Value;
			}
			if (pickRandom == null)
			{
				pickRandom = new Random();
			}
			// Fisher-Yates: from the end down, each slot swaps with a random slot at or before it;
			// lists of 0 or 1 items stay as they are.
			for (var i = list.Count - 1; i >= 1; i--)
			{
				var j = swapRandom.Next(i + 1);
				var temp = list[i];
				list[i] = list[j];
				list[j] = temp;
			}

			//Linq Shuffle
			if (list.Count >= 1)
			{
				list = list.OrderBy(c => Guid.NewGuid()).ToList();
			}

			IList <T> newlist = new List <T>();

			for (var i = 0; i < loops; i++)
			{
				// Each pass draws the elements out in random order and appends them back, keeping
				// the same elements.
				while (list.Count > 0)
				{
					int index = pickRandom.Next(list.Count);
					newlist.Add(list[index]);
					list.RemoveAt(index);
				}
				foreach (T ot in newlist)
				{
					list.Add(ot);
				}

				newlist.Clear();
			}
		}

		public static List <T> SortByProperty <T, P> (this List <T> source, Func <T, P> property, bool ascending = true)
		{
			// OrderBy and OrderByDescending are stable, so equal keys keep their source order in
			// the new list.
			if (!ascending)
			{
				return source.OrderByDescending(property).ToList();
			}

			return source.OrderBy(property).ToList();
		}

		/// <summary>
		/// Cut the list into x parts size of list.Count / chunk amount 
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="source"></param>
		/// <param name="chunkAmount"></param>
		/// <returns></returns>
		public static List <List <T>> SplitByAmount <T> (this IList <T> source, int chunkAmount)
		{
			// Size is Count / chunkAmount rounded down, so 10 items and 3 chunks give size 3 and
			// parts of 3, 3, 3 and 1.
			if (chunkAmount <= 1 || source.Count < chunkAmount)
			{
				return new List <List <T>>() { source.ToList() };
			}

			return source.Split(source.Count / chunkAmount);
		}

		/// <summary>
		/// Cut the list into parts size of chunk size 
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="source"></param>
		/// <param name="chunkSize"></param>
		/// <returns></returns>
		public static List <List <T>> SplitBySize <T> (this IList <T> source, int chunkSize)
		{
			return source.Split(chunkSize);
		}


		public static List <List <T>> Split <T> (this IList <T> source, int chunkSize)
		{
			// Unlike Part, an empty source yields one empty part here.
			if (chunkSize < 1 || source.Count <= chunkSize)
			{
				return new List <List <T>>() { source.ToList() };
			}

			// Index / chunkSize picks the part: with size 3, indices 0-2 form part 0, 3-5 part 1,
			// 6 part 2; GroupBy keeps first-appearance order.
			return source
				.Select((x, i) => new IndexedValue <int, T>(i, x))
				.GroupBy(x => x.Index / chunkSize)
				.Select(x => x.Select(v => v.Value).ToList())
				.ToList();
		}
	}
}
