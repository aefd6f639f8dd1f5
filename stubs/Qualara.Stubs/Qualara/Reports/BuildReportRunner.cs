// Replacement of the product's qualara.Reports assembly (missing here): builds the queued reports.
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using LinqToDB;
using Newtonsoft.Json;
using NLog;
using qualara.Api;
using qualara.Helpers;

namespace qualara.Reports
{
	/// <summary>
	/// Every 3 seconds the timer builds the rows that have no timeCreationEnd, using the two Fn
	/// properties, so both must be set before the timer starts. A report that fails keeps its null
	/// end time and is tried again on the next pass.
	/// </summary>
	public static class BuildReportRunner
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
		private static Timer _timer;
		private static int _running;

		public static Func<IIdentity, Guid[]> GetAllowedReportsFn { get; set; }
		public static Func<ReportData, string, ReportInfo> CreateQualaraReportFn { get; set; }

		/// <summary>Every 3 seconds, one pass at a time, builds the queued reports of the allowed types.</summary>
		public static void RunCheckNewReportTimer()
		{
			_timer = new Timer(_ =>
			{
				if (Interlocked.Exchange(ref _running, 1) == 1)
					return;
				try
				{
					BuildQueuedReports();
				}
				finally
				{
					_running = 0;
				}
			}, null, 3000, 3000);
		}

		private static void BuildQueuedReports()
		{
			var identity = WindowsIdentity.GetCurrent();
			var allowed = GetAllowedReportsFn(identity);
			using (var ctx = QualaraDataHelper.CreateWellsiteContext(identity))
			{
				var queued = ctx.QUALARA_report.Where(f => f.timeCreationEnd == null && allowed.Contains(f.reportID)).ToArray();
				foreach (var report in queued)
				{
					try
					{
						var info = CreateQualaraReportFn(JsonConvert.DeserializeObject<ReportData>(report.parameters), report.creatorName);
						ctx.QUALARA_report.Where(f => f.dbid == report.dbid)
							.Set(f => f.reportBytes, info.Body)
							.Set(f => f.reportExtension, info.Format)
							.Set(f => f.timeCreationEnd, DateTime.Now)
							.Update();
					}
					catch (Exception e)
					{
						Log.Error(e, $"Отчёт {report.dbid} не построен.");
					}
				}
			}
		}
	}
}
