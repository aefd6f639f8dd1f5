// Replacement of the product's Qualara.Db assembly (missing here): the two database contexts.
using LinqToDB;
using LinqToDB.Data;

namespace Qualara.Db
{
	/// <summary>The Qualara database (connection string DraledexDatabaseServer).</summary>
	public class QualaraContext : DataConnection
	{
		/// <summary>Commands time out after 30 seconds, as on SQL Server, unless a caller changes it.</summary>
		public QualaraContext() : base("DraledexDatabaseServer")
		{
			CommandTimeout = 30;
		}

		public ITable<APP_settings> APP_settings => GetTable<APP_settings>();
		public ITable<APP_ref_application> APP_ref_application => GetTable<APP_ref_application>();
		public ITable<QUALARA_ref_well> QUALARA_ref_well => GetTable<QUALARA_ref_well>();
		public ITable<QUALARA_document2object> QUALARA_document2object => GetTable<QUALARA_document2object>();
		public ITable<QUALARA_doc_contract> QUALARA_doc_contract => GetTable<QUALARA_doc_contract>();
		public ITable<QUALARA_smb_well> QUALARA_smb_well => GetTable<QUALARA_smb_well>();
		public ITable<QUALARA_doc_object> QUALARA_doc_object => GetTable<QUALARA_doc_object>();
		public ITable<QUALARA_report> QUALARA_report => GetTable<QUALARA_report>();

		public ITable<T> GetTable<T>() where T : class => DataExtensions.GetTable<T>(this);
	}

	/// <summary>The user and profile database (connection string Udpsys).</summary>
	public class UdpsysContext : DataConnection
	{
		public UdpsysContext() : base("Udpsys") { }

		public ITable<udp_UserProfiles> udp_UserProfiles => this.GetTable<udp_UserProfiles>();
		public ITable<udp_Users> udp_Users => this.GetTable<udp_Users>();
		public ITable<udp_Profiles> udp_Profiles => this.GetTable<udp_Profiles>();
	}
}

namespace Qualara.Db.Integration.Smb
{
	/// <summary>Object types of the company structure.</summary>
	public static class v_company_structure
	{
		public static readonly System.Guid company = new System.Guid("10830B99-F298-4C99-AD7D-9D4EA6FE2D93");
	}

	/// <summary>Companies (subsidiaries) with fixed ids.</summary>
	public static class company
	{
		public static readonly System.Guid PeldaniaОренбург = new System.Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661");
	}
}
