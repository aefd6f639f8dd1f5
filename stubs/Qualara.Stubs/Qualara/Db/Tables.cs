// Replacement of the product's Qualara.Db assembly (missing here): linq2db mappings of the tables
// this program reads and writes, with only the columns it uses. Schema: stubs/db/schema.sql.
using System;
using LinqToDB.Mapping;

namespace Qualara.Db
{
	public enum _APP_applicationType : byte { Service }

	[Table(Schema = "QUALARA", Name = "APP_settings")]
	public class APP_settings
	{
		[PrimaryKey] public Guid dbid { get; set; }
		[Column] public Guid uidApp { get; set; }
		[Column] public string key { get; set; }
		[Column] public string contents { get; set; }
		[Column] public string userName { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "APP_ref_application")]
	public class APP_ref_application
	{
		[PrimaryKey] public Guid dbid { get; set; }
		[Column] public string name { get; set; }
		[Column] public Guid recVersion { get; set; }
		[Column] public byte appType { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "APP_event_log")]
	public class APP_event_log
	{
		[PrimaryKey] public Guid dbid { get; set; }
		[Column] public DateTime timeEvent { get; set; }
		[Column] public string userName { get; set; }
		[Column] public Guid uidApp { get; set; }
		[Column] public string appName { get; set; }
		[Column] public string message { get; set; }
		[Column] public string error { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "QUALARA_ref_well")]
	public class QUALARA_ref_well
	{
		[PrimaryKey] public Guid dbid { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "QUALARA_document2object")]
	public class QUALARA_document2object
	{
		[Column] public Guid uidObject { get; set; }
		[Column] public Guid uidDocument { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "QUALARA_doc_contract")]
	public class QUALARA_doc_contract
	{
		[PrimaryKey] public Guid dbid { get; set; }
		[Column] public string lotusDocumentID { get; set; }
		[Column] public string externalID { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "QUALARA_smb_well")]
	public class QUALARA_smb_well
	{
		[PrimaryKey] public Guid uidSmbGtm { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "QUALARA_doc_object")]
	public class QUALARA_doc_object
	{
		[PrimaryKey] public Guid dbid { get; set; }
		[Column] public int? size { get; set; }
		[Column] public byte[] frontPage { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "QUALARA_doc_project")]
	public class QUALARA_doc_project
	{
		[PrimaryKey] public Guid dbid { get; set; }
		[Column] public DateTime timeCreation { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "QUALARA_doc_sanction")]
	public class QUALARA_doc_sanction
	{
		[PrimaryKey] public Guid dbid { get; set; }
		[Column] public DateTime timeCreation { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "QUALARA_report")]
	public class QUALARA_report
	{
		[PrimaryKey] public Guid dbid { get; set; }
		[Column] public Guid reportID { get; set; }
		[Column] public string name { get; set; }
		[Column] public string creatorName { get; set; }
		[Column] public string parameters { get; set; }
		[Column] public string reportExtension { get; set; }
		[Column] public byte[] reportBytes { get; set; }
		[Column] public DateTime timeCreationBegin { get; set; }
		[Column] public DateTime? timeCreationEnd { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "QUALARA_SapTransaction")]
	public class QUALARA_SapTransaction
	{
		[Column] public string WorkBreakdownStructure { get; set; }
		[Column] public string WorkBreakdownStructureName { get; set; }
		[Column] public string DzoName { get; set; }
		[Column] public decimal Ammount { get; set; }
		[Column] public string SourceDocument { get; set; }
		[Column] public string DocumentNumber { get; set; }
		[Column] public string PositionCode { get; set; }
		[Column] public DateTime? timeEditing { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "QUALARA_v_drill_plan")]
	public class QUALARA_v_drill_plan
	{
		[PrimaryKey] public Guid dbid { get; set; }
		[Column] public DateTime? timeObsolete { get; set; }
		[Column] public int? year { get; set; }
		[Column] public string name { get; set; }
	}

	/// <summary>A planned well of a drill plan.</summary>
	[Table(Schema = "QUALARA", Name = "QUALARA_drill_well")]
	public class QUALARA_drill_well
	{
		[PrimaryKey] public Guid dbid { get; set; }
		[Column] public Guid uidPlan { get; set; }
		[Column] public string name { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "REF_company")]
	public class REF_company
	{
		[PrimaryKey] public Guid dbid { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "TblNarZakaz")]
	public class TblNarZakaz
	{
		[PrimaryKey] public Guid dbid { get; set; }
		[Column] public byte[] fileBytes { get; set; }
		[Column] public string hashValue { get; set; }
		[Column] public Guid? uidSmbCluster { get; set; }
		[Column] public DateTime timeCreation { get; set; }
		[Column] public string creatorName { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "TblNarZakazWell")]
	public class TblNarZakazWell
	{
		[PrimaryKey] public Guid dbid { get; set; }
		[Column] public Guid uidNarZakaz { get; set; }
		[Column] public string sheetName { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "TblNarZakaz2Object")]
	public class TblNarZakaz2Object
	{
		[PrimaryKey] public Guid dbid { get; set; }
		[Column] public Guid uidNarZakaz { get; set; }
		[Column] public Guid uidObject { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "TblSmbWell")]
	public class TblSmbWell
	{
		[PrimaryKey] public Guid uidSmbWell { get; set; }
		[Column] public Guid? uidSmbCompany { get; set; }
		[Column] public Guid uidSmbCluster { get; set; }
		[Column] public Guid? uidNarZakazWell { get; set; }
		[Column] public string localityName { get; set; }
		[Column] public string clusterName { get; set; }
		[Column] public string wellName { get; set; }
		[Column] public bool isInCluster { get; set; }
		[Column] public bool isDeleted { get; set; }
		[Column] public DateTime? drillBeginActual { get; set; }
		[Column] public DateTime? drillEndActual { get; set; }
		[Column] public string profileType { get; set; }
		[Column] public double? offsetActual { get; set; }
		[Column] public string DrillRig { get; set; }
	}

	[Table(Schema = "QUALARA", Name = "TblSapCalculationSetItems")]
	public class TblSapCalculationSetItems
	{
		[PrimaryKey] public Guid dbid { get; set; }
		[Column] public Guid uidSet { get; set; }
		[Column] public string CostItem { get; set; }
		[Column] public string CostCategoryItem { get; set; }
		[Column] public string EkubrdService { get; set; }
	}

	[Table(Name = "udp_UserProfiles")]
	public class udp_UserProfiles
	{
		[Column] public int idUser { get; set; }
		[Column] public int idProfile { get; set; }
	}

	[Table(Name = "udp_Users")]
	public class udp_Users
	{
		[PrimaryKey] public int id { get; set; }
		[Column] public string name { get; set; }
		[Column] public string email { get; set; }
	}

	[Table(Name = "udp_Profiles")]
	public class udp_Profiles
	{
		[PrimaryKey] public int id { get; set; }
		[Column] public Guid? uidCompany { get; set; }
	}
}
