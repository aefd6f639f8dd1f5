// Replacement of the product's DorneNix integration assembly (missing here). Identity does its real
// work; the loads from OIS, SMB and ERA and the data cleanups are plain stand-ins of those outside
// systems: each writes one log entry through StandIn.
using System.Security.Principal;
using BLToolkit.Data;
using qualara.Helpers;

namespace dornenix
{
	public class EraIntegrationConfig
	{
		public string Days { get; set; }
		public string Url { get; set; }
		public string User { get; set; }
		public string Password { get; set; }
	}

	public static class DorneNixHelper
	{
		public static IIdentity Identity { get; } = WindowsIdentity.GetCurrent();

		public static bool LoadNewOisWells(object arg) => StandIn.Run(nameof(LoadNewOisWells));

		public static bool Load(object arg, string smbIntegrationTimeOut) => StandIn.Run("SMB " + nameof(Load));

		public static bool LoadNewEraInfo(object arg, EraIntegrationConfig config) => StandIn.Run(nameof(LoadNewEraInfo));

		public static void CleanupData() => StandIn.Run(nameof(CleanupData));

		public static void DetectZbs() => StandIn.Run(nameof(DetectZbs));

		/// <summary>A connection to the OIS database (connection string OIS).</summary>
		public static DbManager CreateOisConnection() => new DbManager("OIS");
	}
}
