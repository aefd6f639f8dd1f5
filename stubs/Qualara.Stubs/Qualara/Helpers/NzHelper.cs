// Replacement of the product's qualara.Helpers assembly (missing here): work orders ("наряд-заказ").
// DeleteNarZakaz does the real work; ParseNarZakaz is a plain stand-in of the product's order parser
// that only reads each sheet of the workbook with ExcelDataReader and says what it read.
using System;
using System.IO;
using System.Linq;
using ExcelDataReader;
using LinqToDB;
using Qualara.Db;

namespace qualara.Helpers
{
	public class NarZakazWellInfo
	{
		public string sheetName { get; set; }
		public string parseMessage { get; set; }
		public int rowCount { get; set; }
	}

	public class NarZakazInfo
	{
		public NarZakazWellInfo[] Wells { get; set; }
	}

	public static class NzHelper
	{
		/// <summary>Deletes the orders with their wells and their links to objects.</summary>
		public static void DeleteNarZakaz(QualaraContext db, params Guid[] ids)
		{
			db.GetTable<TblNarZakaz2Object>().Delete(f => ids.Contains(f.uidNarZakaz));
			db.GetTable<TblNarZakazWell>().Delete(f => ids.Contains(f.uidNarZakaz));
			db.GetTable<TblNarZakaz>().Delete(f => ids.Contains(f.dbid));
		}

		/// <summary>One well a sheet of the workbook.</summary>
		public static NarZakazInfo ParseNarZakaz(bool throwOnError, string fileName)
		{
			StandIn.Run(nameof(ParseNarZakaz));
			var wells = new System.Collections.Generic.List<NarZakazWellInfo>();
			using (var stream = File.OpenRead(fileName))
			using (var reader = ExcelReaderFactory.CreateReader(stream))
				do
				{
					var rows = 0;
					while (reader.Read())
						rows++;
					wells.Add(new NarZakazWellInfo { sheetName = reader.Name, rowCount = rows, parseMessage = $"Прочитано строк: {rows}" });
				} while (reader.NextResult());
			return new NarZakazInfo { Wells = wells.ToArray() };
		}
	}
}
