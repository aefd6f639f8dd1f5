// Replacement of the product's qualara.Api and qualara.model.Api assemblies (missing here): the data
// contracts this program passes around, with the members it uses.
using System;

namespace qualara.Api
{
	/// <summary>A report request.</summary>
	public class ReportData
	{
		public Guid Dbid { get; set; }
		public Guid ReportID { get; set; }
		public DateTime DateFrom { get; set; }
		public DateTime InclusiveDateTo { get; set; }
		public Guid ObjectsType { get; set; }
		public Guid[] Objects { get; set; }
		public string CreatorName { get; set; }
		public string ReportName { get; set; }
		public string ReportExt { get; set; }
		public string Args { get; set; }
	}

	/// <summary>A built report: Format is the file extension with its dot.</summary>
	public class ReportInfo
	{
		public string Format { get; set; }
		public byte[] Body { get; set; }
	}

	public enum DrillTypeEnum { Estimated }

	public enum WellStateEnum { NotActual }

	/// <summary>Values of analytic parameters over a period.</summary>
	public class ParameterOut
	{
		public enum PeriodGroupModeEnum { StageDates, Quarterly, WellsiteCluster, Daily }

		public enum ObjectGroupModeEnum { DrillRig, Well, DrillRigCluster, Dzo }

		public string[] ParameterIds { get; set; }
		public DateTime DateFrom { get; set; }
		public DateTime DateTo { get; set; }
		public PeriodGroupModeEnum PeriodGroupMode { get; set; }
		public ObjectGroupModeEnum ObjectGroupMode { get; set; }
		public Guid? ObjectId { get; set; }
		public double[][] Values { get; set; } = new double[0][];
	}

	/// <summary>An agreement (contract card) of the document system.</summary>
	public class AgreementItem
	{
		public string externalID { get; set; }
		public string link { get; set; }
		public string branchName { get; set; }
		public DateTime? startDate { get; set; }
		public DateTime? finalDate { get; set; }
		public string serviceCode { get; set; }
	}

	public class WellDocOdataItem
	{
		public DateTime? DrillBegin { get; set; }
		public string LocalityName { get; set; }
	}

	public class BitPosition
	{
		public double Depth { get; set; }
		public DateTime Date { get; set; }
	}

	/// <summary>Daily drilling data of a well.</summary>
	public class DailyData
	{
		public BitPosition[] BitPositions { get; set; } = new BitPosition[0];
	}

	public class SppWithSmbWell
	{
		public string uidSpp { get; set; }
		public Guid? uidSmbGtm { get; set; }
	}

	/// <summary>A planned well of a drill plan.</summary>
	public class PlannedWellInfo
	{
		public Guid Dbid { get; set; }
		public Guid PlanId { get; set; }
		public string Name { get; set; }
	}
}

namespace qualara.model.Api
{
	public enum DashboardReportType { KpiReport, RatingReport }

	public enum DashboardFrequencyType { Unknown, EveryDay, EveryWeek, EveryMonth }

	/// <summary>A dashboard mailing subscription due now: a user or a role.</summary>
	public class ActualDashboardMailingItem
	{
		public int? UserId { get; set; }
		public int? RoleId { get; set; }
		public DashboardReportType Report { get; set; }
		public DashboardFrequencyType Frequency { get; set; }
	}
}

// Namespaces the program imports and no member of which it uses here.
namespace qualara { internal static class Namespace { } }
namespace qualara.Models { internal static class Namespace { } }
namespace qualara.model.Db { internal static class Namespace { } }
namespace qualara.model.Reports { internal static class Namespace { } }
namespace qualara.DrillPlan { internal static class Namespace { } }
