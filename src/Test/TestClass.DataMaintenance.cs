/*
 * Maintenance routines that are run by hand. The first parses every .xls order file in a folder,
 * newest first, and prints each parsed well. The second deletes old rows and duplicate rows from
 * several tables through one data context. The third reads column metadata for a fixed list of
 * tables and writes C# mapping classes to a file, using GetDotNetType to turn each SQL type name
 * into a C# type. Each routine opens its own context and they share no state.
 */
using Qualara.Db;
using LinqToDB;
using LinqToDB.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;

namespace dornenix.Test
{
    static partial class TestClass
    {
        static void TestNarZakaz()
        {
            // Files are sorted by last write time, descending, so the most recently changed file
            // is parsed first.
            foreach (var files in Directory.GetFiles(@"c:\Temp\ceres\NzError\", "*.xls").OrderByDescending(f => new FileInfo(f).LastWriteTime))
            {
                Console.WriteLine(files);
                var wells = qualara.Helpers.NzHelper.ParseNarZakaz(true, files);
                // For each parsed well the output is the sheet name, the parse message, the whole
                // well object formatted as JSON, and then a blank line.
                foreach (var w in wells.Wells)
                {
                    Console.WriteLine(w.sheetName);
                    Console.WriteLine(w.parseMessage);
                    Console.WriteLine(qualara.Helpers.JsonHelper.FormatJson(w));
                    Console.WriteLine();
                }
            }
        }

        static void DeleteOldData()
        {
            // Rows whose timeCreation is earlier than this fixed cutoff count as old.
            var dt = new DateTime(2016, 01, 01);
            using (var db = qualara.Helpers.QualaraDataHelper.CreateWellsiteContext(null))
            {
                //Nar zakaz
                var ids = db.GetTable<TblNarZakaz>().Where(f => f.timeCreation < dt || f.creatorName == "Anonimous user").Select(f => f.dbid).ToList();
                // The ids are fully read by ToList before any delete starts. Each order is then
                // removed one at a time through NzHelper.DeleteNarZakaz.
                foreach (var item in ids)
                {
                    qualara.Helpers.NzHelper.DeleteNarZakaz(db, item);
                }
                //Documents
                var docIds = db.GetTable<QUALARA_doc_project>().Where(f => f.timeCreation < dt).Select(f => f.dbid).ToList();
                // Project and sanction ids go into one list, so all three deletes below use the
                // combined list. A doc_object row is removed when its dbid matches any old project
                // or sanction. An empty list deletes nothing.
                docIds.AddRange(db.GetTable<QUALARA_doc_sanction>().Where(f => f.timeCreation < dt).Select(f => f.dbid));
                db.GetTable<QUALARA_doc_project>().Delete(f => docIds.Contains(f.dbid));
                db.GetTable<QUALARA_doc_sanction>().Delete(f => docIds.Contains(f.dbid));
                db.GetTable<QUALARA_doc_object>().Delete(f => docIds.Contains(f.dbid));

                //SAP calculation set items - delete duplicates
                //---------------------------------------------
                var items = db.GetTable<TblSapCalculationSetItems>().Select(f => new { f.dbid, f.uidSet, f.CostItem, f.CostCategoryItem, f.EkubrdService }).ToLookup(f => new { f.uidSet, f.CostItem, f.CostCategoryItem, f.EkubrdService });
                // Keeps the first item of each (uidSet, CostItem, CostCategoryItem, EkubrdService)
                // group, so items of different sets are never duplicates of each other.
                var delCandidates = items.Where(f => f.Count() > 1).SelectMany(f => f.Skip(1)).Select(f => f.dbid).ToArray();
                // Example: three items in set A share the same cost item, category and service,
                // with ids 5, 8 and 9 in lookup order. Skip(1) keeps 5 and deletes 8 and 9. Which
                // row comes first depends on the order rows are returned, because the query has no
                // OrderBy.
                db.GetTable<TblSapCalculationSetItems>().Delete(f => delCandidates.Contains(f.dbid));

                //SAP calculation get actual only
                var sapItems = db.GetTable<QUALARA_SapTransaction>()
                    .Where(f => f.WorkBreakdownStructure == "112403.003.02-0003-04047")
                    .Select(f => new { f.WorkBreakdownStructure, f.SourceDocument, f.DocumentNumber, f.PositionCode, f.timeEditing, f.Ammount})
                    .ToList()
                    .ToLookup(f => new { f.WorkBreakdownStructure, f.SourceDocument, f.DocumentNumber, f.PositionCode })
                    .Where(f => f.Count() > 1)
                    .SelectMany(f => f.OrderByDescending(d => d.timeEditing).Skip(1))
                    .ToArray();

                //Contract duplicates
                //---------------------------------------------
                var contracts = db.GetTable<QUALARA_doc_contract>().Select(f => new { f.dbid, f.lotusDocumentID, ExternalId = f.externalID }).ToLookup(f => new { f.lotusDocumentID, f.ExternalId });
                // Contracts are grouped by lotusDocumentID and externalID, and all but the first
                // row of each group are deleted. Anonymous-type key equality treats two nulls as
                // equal, so contracts with matching null keys also count as duplicates.
                var delCandidatesFromContract = contracts.Where(f => f.Count() > 1).SelectMany(f => f.Skip(1)).Select(f => f.dbid).ToArray();
                // The two deletes below commit together.
                db.BeginTransaction();
                // The same contract ids are also used to delete doc_object rows that share the
                // dbid.
                db.GetTable<QUALARA_doc_contract>().Delete(f => delCandidatesFromContract.Contains(f.dbid));
                db.GetTable<QUALARA_doc_object>().Delete(f => delCandidatesFromContract.Contains(f.dbid));
                db.CommitTransaction();
            }
        }

        static void GeneratePlanModel()
        {
            using (var db = qualara.Helpers.QualaraDataHelper.CreateWellsiteContext(null))
            {
                var planTables = new[]
                {
                    "dn7matching", "drill_cluster", "drill_delay_reason",
                    "drill_field", "drill_link", "drill_penetration",
                    "drill_plan", "drill_plan_log",
                    "drill_well", "drill_work", "ref_brigade", "ref_casing_kind",
                    "ref_casing_string", "ref_cluster", "ref_contractor",
                    "ref_delay_reason", "ref_document_type", "ref_estimate",
                    "ref_field", "ref_fluid_type", "ref_formation",
                    "ref_geological_horizon", "ref_inception_delay", "ref_movement",
                    "ref_rig", "ref_rig_model", "ref_scheme",
                    "ref_scheme_item", "ref_structure_company", "ref_structure_folder",
                    "ref_tender", "ref_well", "ref_well_category",
                    "ref_well_design", "ref_well_design_element", "ref_well_kind",
                    "ref_well_survey_method", "ref_work", "ref_work_basis",
                    "v_drill_plan", "v_stat_plan", "v_stat_well_nar_zakaz"
                };
                // The whole INFORMATION_SCHEMA.COLUMNS view is read. Filtering by schema "QUALARA" and
                // by table name, both case-insensitive, happens in memory.
                var request = db.ExecuteReader(@"SELECT * FROM INFORMATION_SCHEMA.COLUMNS");
                // Each reader row is projected into a light record. IS_NULLABLE must equal "YES"
                // exactly for the column to count as nullable.
                var result = request.Query(f => new
                {
                    SchemaID = f["TABLE_SCHEMA"].ToString(),
                    TableID = f["TABLE_NAME"].ToString(),
                    Name = f["COLUMN_NAME"].ToString(),
                    IsNullable = f["IS_NULLABLE"].ToString() == "YES",
                    DataType = f["DATA_TYPE"].ToString(),
                })
                .Where(f => f.SchemaID.Equals("QUALARA", StringComparison.InvariantCultureIgnoreCase))
                .Where(f => planTables.Contains(f.TableID, StringComparer.InvariantCultureIgnoreCase))
                .ToLookup(f => new { f.SchemaID, f.TableID });

                var sb = new StringBuilder();
                // Tables are emitted sorted by schema and then by name, so the file order is
                // stable. Columns inside a table keep the order in which the reader returned them.
                foreach (var table in result.OrderBy(f => f.Key.SchemaID).ThenBy(f => f.Key.TableID))
                {
                    sb.AppendFormat("[Table(Schema = \"{0}\", Name = \"{1}\")]", table.Key.SchemaID, table.Key.TableID).AppendLine();
                    sb.AppendFormat("[TableName(Owner = \"{0}\", Name = \"{1}\")]", table.Key.SchemaID, table.Key.TableID).AppendLine();
                    // The class name is "tbl_" plus the table name, so drill_well becomes
                    // tbl_drill_well.
                    sb.AppendFormat("internal class {0}_{1}", "tbl", table.Key.TableID).AppendLine();
                    sb.AppendLine("{");
                    foreach (var column in table)
                    {
                        // Only a column named dbid, in any case, gets the primary-key attributes
                        // of both mapping libraries. Every other column gets [Column].
                        if (column.Name.Equals("dbid", StringComparison.InvariantCultureIgnoreCase))
                            sb.AppendLine("\t[LinqToDB.Mapping.PrimaryKey, BLToolkit.DataAccess.PrimaryKey]");
                        else
                            sb.AppendLine("\t[Column]");
                        // Doubled braces in the format string produce literal braces. For example,
                        // a nullable int column named depth gives "public int? depth { get; set;
                        // }".
                        sb.AppendFormat("\tpublic {0} {1} {{ get; set; }}", GetDotNetType(column.DataType, column.IsNullable), column.Name).AppendLine();
                    }
                    sb.AppendLine("}").AppendLine();
                }
                // The target file is overwritten on each run. Because it is written only at the
                // end, an exception during generation leaves any previous file untouched.
                File.WriteAllText(@"c:\temp\plan_model.cs", sb.ToString());
            }
        }

        static string GetDotNetType(string sqlTypeName, bool isNullable)
        {
            // The match is case-sensitive, so a type name such as "INT" falls through to the
            // default branch.
            switch (sqlTypeName)
            {
                case "uniqueidentifier": return isNullable ? "Guid?" : "Guid";
                case "bit": return isNullable ? "bool?" : "bool";
                // SQL float is 8 bytes, so double; numeric is exact, so decimal.
                case "float": return isNullable ? "double?" : "double";
                case "numeric": return isNullable ? "decimal?" : "decimal";
                case "int": return isNullable ? "int?" : "int";
                case "datetime": return isNullable ? "DateTime?" : "DateTime";
                // nvarchar and varbinary map to reference types, so isNullable has no effect on
                // them.
                case "nvarchar": return "string";
                case "varbinary": return "byte[]";

                default:
                    // The SQL type name is passed as the exception's parameter name. Any unlisted
                    // type, such as varchar, aborts model generation before the file is written.
                    throw new ArgumentOutOfRangeException(sqlTypeName);
            }
        }
    }
}
