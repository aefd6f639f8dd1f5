// Part of the replacement of the product's missing assemblies: the one log entry that each plain
// stand-in of an outside system (NSI, OIS, SAP, SMB, ERA, Lotus, the analytics and the report
// renderers) writes in place of its work.
using NLog;

namespace qualara.Helpers
{
	internal static class StandIn
	{
		private static readonly ILogger Log = LogManager.GetLogger("StandIn");

		internal static bool Run(string name)
		{
			Log.Info($"Заглушка: {name} (внешняя система недоступна)");
			return true;
		}
	}
}
