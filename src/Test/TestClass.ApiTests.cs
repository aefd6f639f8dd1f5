/*
 * Manual checks of the Qualara helpers, each printing its result to the console as JSON through
 * FormatJson. They cover a SAP well match with its count, analytic parameters for the first
 * quarter of 2016 grouped by quarter and drill rig, the planned wells of every current plan, the
 * agreement items, and the stored sizes of documents. The methods share no state, and those that
 * read the database open their own context and dispose of it when they finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using qualara.Api;
using qualara.Helpers;
using Qualara.Db;

namespace dornenix.Test
{
	internal static partial class TestClass
	{
		/// <summary>
		/// The index is zero-based and produced lazily: ["a", "b"] yields ("a", 0) and then ("b",
		/// 1), and nothing runs until the result is enumerated.
		/// </summary>
		internal static IEnumerable<(T Item, int Index)> WithIndex<T>(this IEnumerable<T> source)
		{
			return source.Select((item, index) => (item, index));
		}

		private static void TestTechPlace2Iprc()
		{
			var count = 0;
			var result = QualaraIntegrationHelper.MatchSapWells(null, ref count);
			Console.WriteLine(new { result, count }.FormatJson());
		}

		private static void TestAnalitycsApi()
		{
			var p = QualaraAnaliticHelperEx.GetParameterOuts
			(
				Identity, DrillTypeEnum.Estimated, WellStateEnum.NotActual,
				DateTime.Parse("2016-01-01"), DateTime.Parse("2016-03-31"),
				new[] {"npv", "ropGs", "ropNns"},
				ParameterOut.PeriodGroupModeEnum.Quarterly,
				ParameterOut.ObjectGroupModeEnum.DrillRig
			);
			Console.WriteLine(p.FormatJson());
		}

		private static void TestPlanApi()
		{
			using (var context = QualaraDataHelper.CreateWellsiteContext())
			{
				// Only plans that are not obsolete and have a year are read. ToArray loads them in
				// full before the loop, so the per-plan queries on the same context never run
				// while this query is still being read.
				var plans = context.GetTable<QUALARA_v_drill_plan>()
					.Where(f => f.timeObsolete == null)
					.Where(f => f.year != null)
					.ToArray();
				foreach (var plan in plans)
				{
					Console.WriteLine(plan.name);
					Console.WriteLine(QualaraDataHelper.GetPlannedWellInfos(context, Identity, plan.dbid).FormatJson());
				}
			}
		}

		private static void TestContractorCard2()
		{
			Console.WriteLine(QualaraAnaliticHelperEx.GetAgreementItems().FormatJson());
		}

		private static void TestDocLessons()
		{
			using (var context = QualaraDataHelper.CreateWellsiteContext())
			{
				Console.WriteLine(context.QUALARA_doc_object.Select(f => new { f.dbid, f.size }).ToArray().FormatJson());
			}
		}
	}
}
