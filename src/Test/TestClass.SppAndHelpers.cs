/*
 * Builds a tab-separated report on inconsistencies between SAP transaction work codes, their names
 * and the wells they link to, and writes it to a UTF-16 file. The report has three sections, and
 * each runs its own queries in one shared context. There are also helpers that fetch a URL, bump
 * the shared _callCount and optionally append the formatted JSON response to a StringBuilder. A
 * lazy line enumerator and a one-off estimate call complete the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using CodeJam.Collections;
using qualara.Helpers;
using Qualara.Db;
using LinqToDB;
using NLog;

namespace dornenix.Test
{
	internal static partial class TestClass
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The process's Windows identity, captured once when the class initializes and passed to
		/// every data helper that takes an identity.
		/// </summary>
		private static readonly IIdentity Identity = WindowsIdentity.GetCurrent();

		private static void TestSpp()
		{
			using (var context = QualaraDataHelper.CreateWellsiteContext())
			{
				var sb = new StringBuilder();
				sb.AppendLine("разные спп с одним именем");

				// Keyed by company and name, with each key holding the distinct codes that carry
				// that name.
				var spps = QualaraDataHelper.GetTableSapTransaction(context, Identity)
					.Where(f => f.WorkBreakdownStructureName != null)
					.Select(f => new { f.DzoName, f.WorkBreakdownStructure, f.WorkBreakdownStructureName })
					.Distinct()
					.ToLookup(f => new { f.DzoName, f.WorkBreakdownStructureName }, f => f.WorkBreakdownStructure);

				// Totals per code over all transactions, named or not, rounded to two decimals.
				var sppMap = QualaraDataHelper.GetTableSapTransaction(context, Identity)
					.Select(f => new{ f.WorkBreakdownStructure, f.Ammount })
					.GroupBy(f => f.WorkBreakdownStructure)
					.ToDictionary(g => g.Key, g => decimal.Round(g.Sum(f => f.Ammount), 2));

				foreach (var group in spps.OrderBy(f => f.Key.DzoName).ThenBy(f => f.Key.WorkBreakdownStructureName))
				{
					// A code missing from sppMap gets 0, so it is dropped together with codes
					// whose total is zero.
					var sppsData = group
						.Select(f => new {f, Ammount = sppMap.GetValueOrDefault(f)})
						.Where(f => !FloatHelper.IsZero(f.Ammount))
						.ToArray();

					// Only names that still map to two or more codes are reported. For example,
					// codes A (10.00) and B (0.00) under one name leave only A, so that name is
					// skipped.
					if (sppsData.Length >= 2)
					{
						sb.AppendFormat(
							"{0}\t{1}\t{2}",
							group.Key.DzoName,
							group.Key.WorkBreakdownStructureName,
							string.Join("; ", sppsData.Select(f => $"{f.f} ({f.Ammount:C})")))
							.AppendLine();
					}
				}

				sb
					.AppendLine()
					.AppendLine("1 СПП с разными именами");

				var sppNames = context.GetTable<QUALARA_SapTransaction>()
					.Where(f => f.WorkBreakdownStructureName != null)
					.Select(f => new { f.WorkBreakdownStructure, f.WorkBreakdownStructureName })
					.Distinct()
					.ToLookup(f => f.WorkBreakdownStructure, f => f.WorkBreakdownStructureName)
					.Where(f => f.Count() > 1)
					.OrderBy(f => f.Key)
					.ToList();

				sb.AppendFormat("Spp\tSppName").AppendLine();
				foreach (var line in sppNames)
				{
					sb.AppendFormat("{0}\t{1}", line.Key, string.Join(", ", line)).AppendLine();
				}

				sb
					.AppendLine()
					.AppendLine("1 SPP к 2-м и более скважинам СМБ");

				var spps2 = context.GetTable<QUALARA_SapTransaction>()
					.Where(f => f.WorkBreakdownStructureName != null)
					.Select(f => new { f.WorkBreakdownStructure, f.WorkBreakdownStructureName })
					.Distinct()
					.DistinctBy(f => f.WorkBreakdownStructure)
					.ToDictionary(f => f.WorkBreakdownStructure, f => f.WorkBreakdownStructureName);

				var smbwells = context.GetTable<TblSmbWell>()
					.Select(f => new {f.uidSmbWell, f.localityName, f.clusterName, f.isInCluster, f.wellName, f.isDeleted})
					.ToDictionary(f => f.uidSmbWell);

				// Pairs are grouped by work code on the database side and only codes with more
				// than one distinct well are kept, then the pairs are expanded in memory and
				// deduplicated, so one code linked twice to the same well is not reported.
				var sppWithSmbWells = QualaraDataHelper.GetSppWithSmbWellsQuery(context, Identity)
					.Select(f => new {f.uidSpp, uidSmbGtm = f.uidSmbGtm.Value})
					.GroupBy(f => f.uidSpp)
					.Where(g => g.Select(f => f.uidSmbGtm).Distinct().Count() > 1)
					.ToList()
					.SelectMany(g => g.Select(f => new { SppNum = g.Key, SmbGtm = f.uidSmbGtm }))
					.Distinct()
					.ToArray();

				sb.AppendFormat("Spp\tSppName\tSmbId\tsmbName").AppendLine();
				foreach (var line in sppWithSmbWells)
				{
					// spps2 only holds named codes; a code without a name gets an empty name.
					var sppName = spps2.GetValueOrDefault(line.SppNum);
					// The indexer throws KeyNotFoundException if a linked well id is missing from
					// the well table.
					var smbWell = smbwells[line.SmbGtm];

					// Wells in a cluster show locality, cluster and well. Other wells show only
					// locality and well.
					var smbName = smbWell.isInCluster
						? $"{smbWell.localityName}, {smbWell.clusterName}, {smbWell.wellName}"
						: $"{smbWell.localityName}, {smbWell.wellName}";

					sb.AppendFormat(
						"{0}\t{1}\t{2}\t{3}",
						line.SppNum,
						sppName,
						smbWell.uidSmbWell,
						smbName
						).AppendLine();
				}

				sb.AppendLine();

				// Overwrites any earlier report. It throws if the target directory does not exist.
				File.WriteAllText(@"c:\temp\dbl_spps.tab", sb.ToString(), Encoding.Unicode);
			}
		}

		/// <summary>
		/// Counts every request, failed ones included. A failed status prints the body and then
		/// throws from EnsureSuccessStatusCode. On success the body is optionally logged and then
		/// deserialized to T.
		/// </summary>
		private static async Task<T> ExecuteAndLog<T>(HttpClient httpClient, string requestUri, StringBuilder sb)
		{
			var response = await httpClient.GetAsync(requestUri);
			++_callCount;

			if (!response.IsSuccessStatusCode)
			{
				Console.WriteLine(await response.Content.ReadAsStringAsync());
				response.EnsureSuccessStatusCode();
				return await Task.FromResult(default(T));
			}

			var jsonResponse = await response.Content.ReadAsStringAsync();
			if (sb != null)
			{
				sb.AppendLine(requestUri);
				sb.AppendLine(jsonResponse.FormatJson()).AppendLine();
			}

			return await response.Content.ReadAsAsync<T>();
		}

		/// <summary>
		/// A synchronous variant that only logs. It prefixes the URI with the client's BaseAddress.
		/// </summary>
		private static void ExecuteAndLog<T>(WebClient webClient, string requestUri, StringBuilder sb)
		{
			var jsonResponse = webClient.DownloadString(requestUri);
			++_callCount;

			if (sb == null)
				return;

			sb.AppendLine(webClient.BaseAddress + requestUri);
			sb.AppendLine(jsonResponse.FormatJson()).AppendLine();
		}



		public static IEnumerable<string> EnumerateLines(this StringReader reader)
		{
			return EnumerateLines(reader, false);
		}

		/// <summary>
		/// Runs lazily. The reader is closed only when the caller enumerates to the end with close
		/// set to true.
		/// </summary>
		public static IEnumerable<string> EnumerateLines(this StringReader reader, bool close)
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				yield return line;
			}

			if (close)
				reader.Close();
		}

		internal static void TestЦО()
		{
			using (var ctx = QualaraDataHelper.CreateWellsiteContext())
			{
			    // The estimate is computed for one fixed id and the result is discarded.
			    QualaraAnaliticHelperEx.GetEstimate(ctx, Identity, new Guid("0C4AD93D-8268-4CCB-8908-432114BF1F37"));
			}
		}


	}

}
