// Replacement of the product's qualara.Helpers assembly (missing here): small helpers.
using System;
using System.Collections.Generic;
using LinqToDB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace qualara.Helpers
{
	public static class JsonHelper
	{
		/// <summary>A JSON string re-indented; any other object serialized indented.</summary>
		public static string FormatJson(this object value)
		{
			return value is string json
				? JToken.Parse(json).ToString(Formatting.Indented)
				: JsonConvert.SerializeObject(value, Formatting.Indented);
		}
	}

	public static class QueryHelper
	{
		/// <summary>The byte length of a binary column, computed by the server.</summary>
		[Sql.Function(ProviderName.SqlServer, "DATALENGTH", ServerSideOnly = true)]
		[Sql.Function("LENGTH", ServerSideOnly = true)]
		public static int? SqlDataLength(byte[] data) => throw new InvalidOperationException(nameof(SqlDataLength) + " runs on the server only.");
	}

	public static class FloatHelper
	{
		public static bool IsZero(decimal value) => value == 0m;
	}

	public static class CollectionHelper
	{
		/// <summary>The runs of items between separators; the separators and empty runs are left out.</summary>
		public static IEnumerable<T[]> Split<T>(this IEnumerable<T> source, Func<T, bool> isSeparator)
		{
			var part = new List<T>();
			foreach (var item in source)
			{
				if (!isSeparator(item))
				{
					part.Add(item);
					continue;
				}
				if (part.Count > 0)
					yield return part.ToArray();
				part.Clear();
			}
			if (part.Count > 0)
				yield return part.ToArray();
		}
	}
}
