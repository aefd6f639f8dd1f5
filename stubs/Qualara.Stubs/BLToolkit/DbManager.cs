// Replacement of the BLToolkit library (an outside library no registry here serves): the DbManager
// members this program calls, on linq2db's DataConnection.
using System.Data;
using LinqToDB.Data;

namespace BLToolkit.Data
{
	public class DbManager : DataConnection
	{
		private string _commandText;

		public DbManager(string configurationString) : base(configurationString) { }

		public DbManager SetCommand(string sql)
		{
			_commandText = sql;
			return this;
		}

		public DataTable ExecuteDataTable()
		{
			var table = new DataTable();
			using (var reader = this.ExecuteReader(_commandText))
				table.Load(reader.Reader);
			return table;
		}
	}
}

// A namespace the program imports and no member of which it uses here.
namespace BLToolkit.Mapping { internal static class Namespace { } }
