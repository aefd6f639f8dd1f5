// Stand-in of the product's analytics (an outside service that cannot be had here): each call writes
// one log entry through StandIn and returns an empty result; the agreements come from QUALARA_doc_contract.
using System;
using System.Linq;
using System.Security.Principal;
using qualara.Api;
using Qualara.Db;

namespace qualara.Helpers
{
	public static class QualaraAnaliticHelperEx
	{
		public static AgreementItem[] GetAgreementItems()
		{
			StandIn.Run(nameof(GetAgreementItems));
			using (var ctx = QualaraDataHelper.CreateWellsiteContext())
				return ctx.QUALARA_doc_contract
					.Select(f => new AgreementItem { externalID = f.externalID, link = f.lotusDocumentID })
					.ToArray();
		}

		public static ParameterOut GetParameterOuts(IIdentity identity, DrillTypeEnum drillType, WellStateEnum wellState, DateTime dateFrom, DateTime dateTo,
			string[] parameterIds, ParameterOut.PeriodGroupModeEnum periodGroupMode, ParameterOut.ObjectGroupModeEnum objectGroupMode, Guid? objectId = null)
		{
			StandIn.Run(nameof(GetParameterOuts));
			return new ParameterOut
			{
				ParameterIds = parameterIds,
				DateFrom = dateFrom,
				DateTo = dateTo,
				PeriodGroupMode = periodGroupMode,
				ObjectGroupMode = objectGroupMode,
				ObjectId = objectId
			};
		}

		public static ParameterOut GetFinParameterOuts(IIdentity identity, DrillTypeEnum drillType, WellStateEnum wellState, DateTime dateFrom, DateTime dateTo,
			string[] parameterIds, ParameterOut.PeriodGroupModeEnum periodGroupMode, ParameterOut.ObjectGroupModeEnum objectGroupMode, Guid? finObjectId = null)
		{
			return GetParameterOuts(identity, drillType, wellState, dateFrom, dateTo, parameterIds, periodGroupMode, objectGroupMode, finObjectId);
		}

		public static object GetEstimate(QualaraContext ctx, IIdentity identity, Guid wellId)
		{
			StandIn.Run(nameof(GetEstimate));
			return null;
		}

		public static DailyData GetDailyData(QualaraContext ctx, IIdentity identity, string culture, Guid wellId,
			bool withBitPositions, bool withDepths, bool withOperations, bool withDelays, bool withPlan,
			int maxBitPositions, int maxDepths, int maxOperations, int maxDelays, int daysBefore, int daysAfter, bool actualOnly)
		{
			StandIn.Run(nameof(GetDailyData));
			return new DailyData();
		}
	}
}
