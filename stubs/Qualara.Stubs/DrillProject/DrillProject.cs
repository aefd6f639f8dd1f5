// Replacement of the DrillProject assemblies (another product of the maker, missing here): the
// members this program's code names.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace DrillProject.Common.Helper
{
	public static class HttpHelper
	{
		public static string Uri { get; set; }

		public static HttpClient CreateHttpClient()
		{
			return new HttpClient(new HttpClientHandler { UseDefaultCredentials = true }) { BaseAddress = new Uri(Uri) };
		}
	}
}

namespace DrillProject.Data
{
	/// <summary>In-memory lists of table rows by row type.</summary>
	public static class DataRepository
	{
		private static readonly Dictionary<Type, object> Data = new Dictionary<Type, object>();

		public static void AddData(Type type, object data)
		{
			lock (Data)
				Data[type] = data;
		}
	}

	public class EditableListEx<T> : List<T>
	{
		public EditableListEx(IEnumerable<T> items) : base(items) { }
	}
}

// Namespaces the program imports and no member of which it uses here.
namespace DrillProject.Data.Base { internal static class Namespace { } }
namespace DrillProject.Data.Common { internal static class Namespace { } }
namespace DrillProject.Data.Drilling { internal static class Namespace { } }
