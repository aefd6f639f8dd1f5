using System;

namespace Qualara.Scheduler
{
	/// <summary>
	/// This service as an application of the Qualara database: its id in APP_ref_application,
	/// APP_settings and the event log, and its name.
	/// </summary>
	internal static class CeresModule
	{
		public static readonly Guid SvcId = new Guid("7C0E6A52-3F4B-4D1E-9A8C-2B5D6E7F8A91");
		public const string SvcName = "Ceres server service (Qualara.Scheduler)";
	}
}
