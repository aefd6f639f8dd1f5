// Replacement of the CodeJam library (an outside library no registry here serves): the extension
// methods this program calls, written from their callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CodeJam
{
	public static class ExceptionExtensions
	{
		/// <summary>The exception with its inner exceptions and stack traces, for a log.</summary>
		public static string ToDiagnosticString(this Exception exception) => exception?.ToString() ?? string.Empty;
	}
}

namespace CodeJam.Strings
{
	public static class StringExtensions
	{
		public static string Join(this IEnumerable<string> values, string separator) => string.Join(separator, values);

		public static string ToInvariantString(this double value) => value.ToString("R", CultureInfo.InvariantCulture);
	}
}

namespace CodeJam.Dates
{
	public static class DateTimeExtensions
	{
		public static int DaysInMonth(this DateTime date) => DateTime.DaysInMonth(date.Year, date.Month);
	}
}

namespace CodeJam.Collections
{
	public static class EnumerableExtensions
	{
		/// <summary>The first element of each key, in the source order.</summary>
		public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
		{
			var seen = new HashSet<TKey>();
			return source.Where(item => seen.Add(keySelector(item)));
		}
	}

	public static class DictionaryExtensions
	{
		/// <summary>The value of the key, or the default of its type where the key is missing.</summary>
		public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
		{
			return dictionary.TryGetValue(key, out var value) ? value : default;
		}
	}
}
