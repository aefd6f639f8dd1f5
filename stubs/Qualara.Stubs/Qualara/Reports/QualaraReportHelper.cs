// Replacement of the product's qualara.reports assembly (missing here). Queuing reports and naming
// files do their real work; CreateQualaraReport and CreateAnalylicChart are plain stand-ins of the
// product's report renderers: they write a log entry and render the request as UTF-8 text.
using System;
using System.Linq;
using System.Security.Principal;
using System.Text;
using LinqToDB;
using Newtonsoft.Json;
using qualara.Api;
using qualara.Helpers;
using Qualara.Db;

namespace qualara.reports
{
	/// <summary>
	/// BeginCreateReport stores the whole request as JSON under a new Dbid with no end time. That
	/// row is then built by BuildReportRunner once its allowed list holds the ReportID.
	/// GetAllowedBuilders ignores the identity and always gives the three ids above.
	/// </summary>
	public static class QualaraReportHelper
	{
		public static readonly Guid КПЭ_По_Бурению_И_ЗБС = new Guid("53D31F93-B26D-48E1-AE52-7CA179D67E48");
		public static readonly Guid РейтингДоПоБурению = new Guid("91E44618-3301-42A3-96A1-43C45D578344");
		public static readonly Guid MismatchedContractors = new Guid("6F1C2B1E-3A0D-4C55-9E0B-7D0A2C9F4E21");

		public static ReportInfo CreateQualaraReport(ReportData data, string userName)
		{
			StandIn.Run(nameof(CreateQualaraReport));
			var text = new StringBuilder()
				.AppendLine($"Отчёт: {data.ReportID} {data.ReportName}")
				.AppendLine($"Период: {data.DateFrom:d} - {data.InclusiveDateTo:d}")
				.AppendLine($"Тип объектов: {data.ObjectsType}")
				.AppendLine($"Объекты: {string.Join(", ", data.Objects ?? new Guid[0])}")
				.AppendLine($"Параметры: {data.Args}")
				.AppendLine($"Автор: {userName}");
			return new ReportInfo { Format = ".txt", Body = Encoding.UTF8.GetBytes(text.ToString()) };
		}

		/// <summary>The report types this module builds.</summary>
		public static Guid[] GetAllowedBuilders(IIdentity identity)
		{
			return new[] { КПЭ_По_Бурению_И_ЗБС, РейтингДоПоБурению, MismatchedContractors };
		}

		/// <summary>Queues the report for BuildReportRunner; the data comes back with its Dbid.</summary>
		public static ReportData BeginCreateReport(IIdentity identity, ReportData data)
		{
			data.Dbid = Guid.NewGuid();
			using (var ctx = QualaraDataHelper.CreateWellsiteContext(identity))
				ctx.Insert(new QUALARA_report
				{
					dbid = data.Dbid,
					reportID = data.ReportID,
					name = data.ReportName ?? data.ReportID.ToString(),
					creatorName = data.CreatorName ?? identity?.Name,
					reportExtension = data.ReportExt,
					parameters = JsonConvert.SerializeObject(data),
					timeCreationBegin = DateTime.Now
				});
			return data;
		}

		public static byte[] CreateAnalylicChart(int chartType, ParameterOut.PeriodGroupModeEnum periodGroupMode,
			ParameterOut.ObjectGroupModeEnum objectGroupMode, ParameterOut[] parameters)
		{
			StandIn.Run(nameof(CreateAnalylicChart));
			var text = new StringBuilder().AppendLine($"{chartType}\t{periodGroupMode}\t{objectGroupMode}");
			foreach (var p in parameters)
				text.AppendLine($"{p.DateFrom:d}\t{p.DateTo:d}\t{p.ObjectId}\t{string.Join(";", p.ParameterIds ?? new string[0])}\t{p.Values.Length}");
			return Encoding.UTF8.GetBytes(text.ToString());
		}

		public static string GetExcelName(int chartType, DrillTypeEnum drillType, WellStateEnum wellState, DateTime date, string[] parameterIds,
			ParameterOut.PeriodGroupModeEnum periodGroupMode, ParameterOut.ObjectGroupModeEnum objectGroupMode, Guid? objectId, string title)
		{
			// With no objectId the name ends at the parameter count, for example "…_Day_Well_2"
			// for two parameterIds, and a null array counts as 0.
			return $"{chartType}_{title}_{drillType}_{wellState}_{date:yyyyMMdd}_{periodGroupMode}_{objectGroupMode}_{parameterIds?.Length ?? 0}{(objectId == null ? "" : "_" + objectId)}";
		}
	}
}
