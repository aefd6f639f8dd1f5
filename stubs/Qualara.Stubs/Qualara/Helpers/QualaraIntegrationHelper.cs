// Stand-in of the product's integrations with NSI, OIS, SAP, SMB and Lotus (outside systems that
// cannot be had here): each procedure writes one log entry through StandIn and does nothing else.
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Qualara.Db;

namespace qualara.Helpers
{
	/// <summary>
	/// Every procedure ignores its arguments, leaves the ref counts count and maxUpdate unchanged,
	/// and where it returns bool it reports true from StandIn.Run. The timer first fires one minute
	/// after RunCheckNewDataTimer is called and then every minute after that.
	/// </summary>
	public static class QualaraIntegrationHelper
	{
		private static Timer _checkNewDataTimer;

		public static bool DisableLoadNsiField { get; set; }
		public static bool DisableLoadNsiOilField { get; set; }
		public static bool LoggingLoadNsi { get; set; }

		public static bool LoadNewNsiItems(object arg) => StandIn.Run(nameof(LoadNewNsiItems));

		public static bool MatchSapWells(object arg, ref int count) => StandIn.Run(nameof(MatchSapWells));

		public static bool MatchOisAndSmbWells(object arg) => StandIn.Run(nameof(MatchOisAndSmbWells));

		public static bool MatchSapAndSmbCompanies(object arg) => StandIn.Run(nameof(MatchSapAndSmbCompanies));

		public static bool UpdateContractParents(object arg) => StandIn.Run(nameof(UpdateContractParents));

		public static void UpdateSpps(QualaraContext ctx, IIdentity identity, ref int maxUpdate) => StandIn.Run(nameof(UpdateSpps));

		/// <summary>Starts the timer that checks the outside systems for new data every minute.</summary>
		public static void RunCheckNewDataTimer()
		{
			_checkNewDataTimer = new Timer(_ => StandIn.Run("CheckNewData"), null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
		}

		public static void UpdateCostCategories() => StandIn.Run(nameof(UpdateCostCategories));
		public static void SendNotificationCosts() => StandIn.Run(nameof(SendNotificationCosts));
		public static void CheckContractNotification() => StandIn.Run(nameof(CheckContractNotification));
		public static void CheckDocumentLoadedNotification() => StandIn.Run(nameof(CheckDocumentLoadedNotification));
		public static void SendAlarmsSppNotification() => StandIn.Run(nameof(SendAlarmsSppNotification));
		public static void UpdateProductionFacilities() => StandIn.Run(nameof(UpdateProductionFacilities));
		public static void MatchSmbOisProductions() => StandIn.Run(nameof(MatchSmbOisProductions));
		public static void UpdateSapContractors() => StandIn.Run(nameof(UpdateSapContractors));
		public static void MatchSmbSapContractors() => StandIn.Run(nameof(MatchSmbSapContractors));
		public static void UpdateNsiAttributes() => StandIn.Run(nameof(UpdateNsiAttributes));
		public static void FormationDayVerstka() => StandIn.Run(nameof(FormationDayVerstka));
		public static void DeleteSapDuplicates() => StandIn.Run(nameof(DeleteSapDuplicates));
		public static void DeleteLotusDuplicates() => StandIn.Run(nameof(DeleteLotusDuplicates));
		public static void ExportImportPpp() => StandIn.Run(nameof(ExportImportPpp));
		public static void SetContractDocProperties() => StandIn.Run(nameof(SetContractDocProperties));

		/// <summary>The contract number without blanks, in upper case.</summary>
		public static string NormalizeContractId(string contractId)
		{
			// A null id gives an empty string, and all whitespace is dropped, including tabs, so "
			// ab 12\t" gives "AB12".
			return new string((contractId ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
		}
	}
}
