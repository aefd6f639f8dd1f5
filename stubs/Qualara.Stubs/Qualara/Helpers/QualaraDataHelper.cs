// Replacement of the product's qualara.Helpers assembly (missing here): database access helpers and
// the database event log.
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using LinqToDB;
using NLog;
using qualara.Api;
using Qualara.Db;

namespace qualara.Helpers
{
	public static class QualaraDataHelper
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
		private static readonly ConcurrentQueue<APP_event_log> Events = new ConcurrentQueue<APP_event_log>();
		private static readonly Timer FlushTimer = new Timer(_ => FlushDbLog(), null, 5000, 5000);

		public static bool IsRunningOnPvTestServer => bool.TryParse(ConfigurationManager.AppSettings["PvTestServer"], out var b) && b;

		/// <summary>Checks that the Qualara database answers and logs the outcome.</summary>
		public static void CheckInitialState()
		{
			try
			{
				using (var ctx = CreateWellsiteContext())
					ctx.APP_settings.Count();
				Log.Info("База данных Qualara доступна.");
			}
			catch (Exception e)
			{
				Log.Error(e, "База данных Qualara недоступна.");
			}
		}

		/// <summary>Queues an event for the database event log; a timer writes the queue every 5 seconds, FlushDbLog at once.</summary>
		public static void LogEvent(IIdentity identity, Guid appId, string appName, string message, string error = null)
		{
			Events.Enqueue(new APP_event_log
			{
				dbid = Guid.NewGuid(),
				timeEvent = DateTime.Now,
				userName = identity?.Name,
				uidApp = appId,
				appName = appName,
				message = message,
				error = error
			});
		}

		public static void FlushDbLog()
		{
			lock (Events)
			{
				if (Events.IsEmpty)
					return;
				try
				{
					using (var ctx = CreateWellsiteContext())
						while (Events.TryPeek(out var item))
						{
							ctx.Insert(item);
							Events.TryDequeue(out _);
						}
				}
				catch (Exception e)
				{
					Log.Error(e, "Журнал событий не записан в базу данных.");
				}
			}
		}

		public static QualaraContext CreateWellsiteContext(IIdentity identity = null) => new QualaraContext();

		public static UdpsysContext CreateUdpsysContext() => new UdpsysContext();

		/// <summary>True for the accounts listed in the Developers setting (';'-separated).</summary>
		public static bool IsDeveloper(IIdentity identity)
		{
			var developers = ConfigurationManager.AppSettings["Developers"] ?? string.Empty;
			return identity != null && developers.Split(';').Any(f => string.Equals(f.Trim(), identity.Name, StringComparison.OrdinalIgnoreCase));
		}

		public static string ComputeHashAsString(MD5 md5, byte[] data)
		{
			return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
		}

		/// <summary>Similarity of two strings from 0 to 1: one less the edit distance over the longer length.</summary>
		public static double ComputeMatchPercent(string first, string second, bool caseSensitive)
		{
			first = first ?? string.Empty;
			second = second ?? string.Empty;
			if (!caseSensitive)
			{
				first = first.ToUpperInvariant();
				second = second.ToUpperInvariant();
			}
			var length = Math.Max(first.Length, second.Length);
			if (length == 0)
				return 1;
			var row = Enumerable.Range(0, second.Length + 1).ToArray();
			for (var i = 1; i <= first.Length; i++)
			{
				var diagonal = row[0];
				row[0] = i;
				for (var j = 1; j <= second.Length; j++)
				{
					var above = row[j];
					row[j] = Math.Min(Math.Min(row[j] + 1, row[j - 1] + 1), diagonal + (first[i - 1] == second[j - 1] ? 0 : 1));
					diagonal = above;
				}
			}
			return 1 - (double)row[second.Length] / length;
		}

		/// <summary>The wells that are not deleted.</summary>
		public static IQueryable<TblSmbWell> GetTableSmbWell(this QualaraContext ctx, IIdentity identity)
		{
			return ctx.GetTable<TblSmbWell>().Where(f => !f.isDeleted);
		}

		public static PlannedWellInfo[] GetPlannedWellInfos(QualaraContext ctx, IIdentity identity, Guid? planId = null)
		{
			return ctx.GetTable<QUALARA_drill_well>()
				.Where(f => planId == null || f.uidPlan == planId)
				.Select(f => new PlannedWellInfo { Dbid = f.dbid, PlanId = f.uidPlan, Name = f.name })
				.ToArray();
		}

		public static IQueryable<QUALARA_SapTransaction> GetTableSapTransaction(QualaraContext ctx, IIdentity identity)
		{
			return ctx.GetTable<QUALARA_SapTransaction>();
		}

		public static IQueryable<SppWithSmbWell> GetSppWithSmbWellsQuery(QualaraContext ctx, IIdentity identity)
		{
			return Enumerable.Empty<SppWithSmbWell>().AsQueryable();
		}

		public static WellDocOdataItem[] GetWellDocOdataItems(QualaraContext ctx, IIdentity identity, Guid? objectId, bool actualOnly)
		{
			return new WellDocOdataItem[0];
		}
	}
}
