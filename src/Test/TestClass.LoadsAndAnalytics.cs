/*
 * Developer test routines that export analytic charts to Excel workbooks, reload SQL insert
 * scripts into the wellsite database, dump a wellbore query to a tab-separated file and time
 * per-well daily-data requests. Each method stands alone: it opens its own context or connection
 * in a using block and writes its results to local files or the console. They share the Identity
 * value of the partial class, and TestDayDepthApi also resets and uses the _callCount field, but
 * no call order between the methods is needed.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using qualara.Api;
using Qualara.Db;
using qualara.Helpers;
using qualara.reports;
using LinqToDB.Data;
using QualaraIntegrationHelper = qualara.Helpers.QualaraIntegrationHelper;

#endregion

namespace dornenix.Test
{
    internal static partial class TestClass
    {
        /// <summary>
        /// Every block follows the same path: build parameter outputs with GetParameterOuts or
        /// GetFinParameterOuts, pass them as a one-element array to CreateAnalylicChart, and write
        /// the returned bytes as an .xlsx file.
        /// </summary>
        private static void Web2Xlsx()
        {
            // The same id list goes to GetParameterOuts and to GetExcelName, so the generated file
            // name reflects the series the chart was built from.
            var objectIds = new[]
            {
                "npv",
                "ropGs",
                "ropNns",
                "drillingDurationGs",
                "drillingDurationNns",
                "explorationDurationGs",
                "explorationDurationNns",
                "buildingDurationGs",
                "buildingDurationNns",
                "drillingBrigades",
                "explorationBrigades",
                "drilledWells",
                "buildedWells",
                "enteredWells",
                "incident_per_1000m",
                "hours_per_incident"
            };

            var p = QualaraAnaliticHelperEx.GetParameterOuts
                (
                    Identity, DrillTypeEnum.Estimated, WellStateEnum.NotActual,
                    DateTime.Parse("2014-01-01"), DateTime.Parse("2016-12-31"),
                    objectIds,
                    ParameterOut.PeriodGroupModeEnum.StageDates,
                    ParameterOut.ObjectGroupModeEnum.DrillRig
                );
            // The chart receives the period and object grouping modes separately from the
            // parameter data, so they are repeated here beside the ones passed to
            // GetParameterOuts.
            var data = qualara.reports.QualaraReportHelper.CreateAnalylicChart(0, ParameterOut.PeriodGroupModeEnum.StageDates,
                ParameterOut.ObjectGroupModeEnum.DrillRig, new[] {p});
            // Only this first workbook gets a name computed by the report helper; the later blocks
            // write to fixed file names.
            var fileName = QualaraReportHelper.GetExcelName
            (
                0, DrillTypeEnum.Estimated, WellStateEnum.NotActual,
                DateTime.Parse("2014-01-01"), objectIds,
                ParameterOut.PeriodGroupModeEnum.StageDates,
                ParameterOut.ObjectGroupModeEnum.DrillRig,
                null,
                "Физика"
            );
            // WriteAllBytes overwrites an existing file of that name and throws if the target
            // folder does not exist.
            File.WriteAllBytes(Path.Combine("c:\\temp\\ceres\\", fileName + ".xlsx"), data);

            var p2 = QualaraAnaliticHelperEx.GetParameterOuts
            (
                Identity, DrillTypeEnum.Estimated, WellStateEnum.NotActual,
                DateTime.Parse("2015-06-01"), DateTime.Parse("2016-03-31"),
                objectIds,
                ParameterOut.PeriodGroupModeEnum.Quarterly,
                ParameterOut.ObjectGroupModeEnum.DrillRig
            );
            var data2 =
                qualara.reports.QualaraReportHelper.CreateAnalylicChart(0, ParameterOut.PeriodGroupModeEnum.Quarterly,
                    ParameterOut.ObjectGroupModeEnum.DrillRig, new[] {p2});
            File.WriteAllBytes(@"c:\temp\ceres\0_quarter.xlsx", data2);

            var p3 = QualaraAnaliticHelperEx.GetParameterOuts
            (
                Identity, DrillTypeEnum.Estimated, WellStateEnum.NotActual,
                DateTime.Parse("2016-01-01"), DateTime.Parse("2016-03-31"),
                objectIds,
                ParameterOut.PeriodGroupModeEnum.WellsiteCluster,
                ParameterOut.ObjectGroupModeEnum.DrillRig
            );
            var data3 =
                qualara.reports.QualaraReportHelper.CreateAnalylicChart(0, ParameterOut.PeriodGroupModeEnum.WellsiteCluster,
                    ParameterOut.ObjectGroupModeEnum.DrillRig, new[] {p3});
            File.WriteAllBytes(@"c:\temp\ceres\0_month.xlsx", data3);

            // This block narrows the series to two ids, groups by well with daily periods, and
            // passes Guid.Empty as an extra argument.
            var p4 = QualaraAnaliticHelperEx.GetParameterOuts
            (
                Identity, DrillTypeEnum.Estimated, WellStateEnum.NotActual,
                DateTime.Parse("2016-01-01"), DateTime.Parse("2016-03-31"),
                new[] {"ropGs", "ropNns"},
                ParameterOut.PeriodGroupModeEnum.Daily,
                ParameterOut.ObjectGroupModeEnum.Well, Guid.Empty
            );
            var data4 = qualara.reports.QualaraReportHelper.CreateAnalylicChart(0, ParameterOut.PeriodGroupModeEnum.Daily,
                ParameterOut.ObjectGroupModeEnum.Well, new[] {p4});
            File.WriteAllBytes(@"c:\temp\ceres\1_month.xlsx", data4);


            var p5 = QualaraAnaliticHelperEx.GetParameterOuts
            (
                Identity, DrillTypeEnum.Estimated, WellStateEnum.NotActual,
                DateTime.Parse("2015-05-01"), DateTime.Parse("2016-03-31"),
                new[] {"ropGs", "ropNns"},
                ParameterOut.PeriodGroupModeEnum.WellsiteCluster,
                ParameterOut.ObjectGroupModeEnum.DrillRig
            );
            var data5 = QualaraReportHelper.CreateAnalylicChart(1,
                ParameterOut.PeriodGroupModeEnum.WellsiteCluster,
                ParameterOut.ObjectGroupModeEnum.DrillRig, new[] {p5});
            File.WriteAllBytes("c:\\temp\\ceres\\1_month_dyn.xlsx", data5);


            // This call passes an explicit Guid as the extra argument, and its grouping by drill
            // rig cluster differs from the Well grouping given to the chart below.
            var p6 = QualaraAnaliticHelperEx.GetParameterOuts
            (
                Identity, DrillTypeEnum.Estimated, WellStateEnum.NotActual,
                DateTime.Parse("2016-01-01"), DateTime.Parse("2016-03-31"),
                new[] {"ropGs", "ropNns"},
                ParameterOut.PeriodGroupModeEnum.Daily,
                ParameterOut.ObjectGroupModeEnum.DrillRigCluster,
                Guid.Parse("C595159E-E644-4EA9-85A4-B6B461DDC3A3")
            );
            var data6 = qualara.reports.QualaraReportHelper.CreateAnalylicChart(0, ParameterOut.PeriodGroupModeEnum.Daily,
                ParameterOut.ObjectGroupModeEnum.Well, new[] {p6});
            File.WriteAllBytes("c:\\temp\\ceres\\2_month.xlsx", data6);

            // The financial variant takes a single combined id string and passes finObjectId as a
            // named argument.
            var p7 = QualaraAnaliticHelperEx.GetFinParameterOuts
            (
                Identity, DrillTypeEnum.Estimated, WellStateEnum.NotActual,
                DateTime.Parse("2016-04-01"), DateTime.Parse("2016-06-30"),
                new[] {"Gs704AF9E4-E562-421A-BF02-BA28DF8BC0A1"},
                ParameterOut.PeriodGroupModeEnum.Quarterly,
                ParameterOut.ObjectGroupModeEnum.Dzo,
                finObjectId: new Guid("497E1686-88A6-40A0-8C8A-A8D09D2DFEDF")
            );
            var data7 = QualaraReportHelper.CreateAnalylicChart(4,
                ParameterOut.PeriodGroupModeEnum.Quarterly,
                ParameterOut.ObjectGroupModeEnum.Well, new[] {p7});
            File.WriteAllBytes("c:\\temp\\ceres\\fin.xlsx", data7);
        }

        private static void UpdateSapSpps()
        {
            // The maxUpdate counter starts at 0 and is passed by ref, so UpdateSpps can write back
            // to it; the method ignores whatever value comes back.
            using (var ctx = QualaraDataHelper.CreateWellsiteContext(null))
            {
                var maxUpdate = 0;
                QualaraIntegrationHelper.UpdateSpps(ctx, Identity, ref maxUpdate);
            }
        }

        /// <summary>
        /// Runs in two passes: it first scans every INSERT line of every script to build one DELETE
        /// per table, then runs those deletes and replays each script batch by batch. It returns at
        /// once unless IsDeveloper reports the identity as a developer.
        /// </summary>
        private static void LoadSapData2()
        {
            if (QualaraDataHelper.IsDeveloper(Identity) == false) return;

            // Only the top folder is searched, and only files matching *.sql are loaded.
            var files = Directory.GetFiles(@"c:\temp\ceres\sap\insert", "*.sql");

            //удаляем все данные из таблиц
            var commands = new HashSet<string>();
            // File.ReadLines reads lazily, so the scripts are streamed line by line and never held
            // whole in memory.
            var lines = files.SelectMany(File.ReadLines);
            foreach (var line in lines)
            {
                if (line.StartsWith("INSERT", StringComparison.InvariantCultureIgnoreCase) == false) continue;

                // The search for "]" starts just past the "INSERT [QUALARA].[" prefix, so it finds the
                // bracket closing the table name rather than the schema; a line without that
                // bracket gives -1 and Substring then takes an empty string.
                var tableNameEnd = line.IndexOf("]", "INSERT [QUALARA].[".Length, StringComparison.InvariantCultureIgnoreCase);
                // Turns "INSERT [QUALARA].[Table]" into "DELETE FROM [QUALARA].[Table]"; the HashSet keeps
                // one delete per table however many insert lines name it.
                var command = line.Substring(0, tableNameEnd + 1).Replace("INSERT ", "DELETE FROM ");
                // A HashSet does not keep insertion order, so the deletes run in no set order.
                commands.Add(command);
            }

            using (var ctx = QualaraDataHelper.CreateWellsiteContext(null))
            {
                // The timeout is multiplied rather than set, so a 30-second default becomes 30000
                // seconds for the large deletes and batches.
                ctx.CommandTimeout = ctx.CommandTimeout * 1000;
                foreach (var command in commands)
                {
                    // All deletes finish before any insert runs, so rows loaded from one file
                    // cannot be wiped by a later delete for the same table.
                    ctx.Execute(command);
                }

                var total = 0;
                foreach (var file in files)
                {
                    // USE lines are dropped so the statements run against the database the context
                    // is connected to. Lines that are exactly "GO" mark batch boundaries, because
                    // GO is a client-tool separator the server does not accept.
                    var grblocks = File.ReadLines(file).Where(f => f.StartsWith("USE ") == false).Split(f => f == "GO");
                    foreach (var grblock in grblocks)
                    {
                        // Rewriting the casts to DateTime2 lets the script's literals use
                        // DateTime2's wider range and precision.
                        var sql = string.Join(Environment.NewLine, grblock).Replace("' AS DateTime)", "' AS DateTime2)");
                        // Each batch runs through SafeExecute with 0 and TraceEventType.Warning as
                        // arguments, and the returned count is added to the running total printed
                        // after every batch.
                        var count = QualaraHelper.SafeExecute(() => ctx.Execute(sql), 0, TraceEventType.Warning, null);
                        total += count;
                        Console.WriteLine($"Inserted: {count}. Total: {total}.");
                    }
                }
            }
        }

        /// <summary>
        /// Runs one query over the OIS connection and writes every row as tab-separated text, with
        /// the column names as the header.
        /// </summary>
        private static void LoadOisWellbores()
        {
            using (var db = DorneNixHelper.CreateOisConnection())
            {
                // The three tables are joined with comma syntax and WHERE conditions on SK_1, and
                // the || operator concatenates the cluster number and letter columns into one id.
                var sql = @"
SELECT 
    s.sk_1 wellId, 
    s.s1_1 wellName, 
    s.ms_1 localityId, 
    GetNE(s.ms_1) localityName, 
    (s.KS_1 || s.LK_1) clusterId, 
    (s.KS_1 || s.LK_1) clusterName, 
    s.om_1 dzoId, 
    GetNE(s.om_1) dzoName, 
    s.pr_1 Predpriyatie, 
    s.om_1 Obedinenie, 
    s.pr_1 Predpriyatie, 
    s.zx_1 Tseh, 
    s.KS_1 KustNomer, 
    s.LK_1 KustLitera, 
    s.ra_1 Rayon, 
    s.dn_1 NachaloBurenia,
    s.db_1 OkonchanieBurenia, 
    S.st2_1 LizenzionnyiyUchastok, 
    xr.XR_1 HarakterRaboty, 
    xr.dz_1 DataNachalaRabotyPoHarakteru,
    GetNE(br.SA_1),
    GetNE(br.C1_1),
    GetNE(br.NP_1),
    GetNE(br.MS_1),
    GetNE(br.NN_1),
    GetNE(br.SZ_1),
    GetNE(br.ZW_1),
    GetNE(br.YV_1),
    GetNE(br.OR_1),
    GetNE(br.OB_1),
    GetNE(br.OZ_1),
    GetNE(br.SB_1),
    GetNE(br.PRBUR_1),
    GetNE(br.BH_1),
    br.*
FROM 
    SPSKV s, spskv_bore br, FOND XR
WHERE 
    XR.SK_1=S.SK_1 
    AND XR.D2_1=99999999 
    AND br.SK_1=S.SK_1 
    --AND s.sk_1=3130120800
";

                var r = db.SetCommand(sql).ExecuteDataTable();
                var sb = new StringBuilder();
                // The header comes from the DataTable's own column names, so its order matches the
                // row values below.
                sb.AppendLine(string.Join("\t", r.Columns.Cast<DataColumn>().Select(f => f.ColumnName)));
                foreach (DataRow r1 in r.Rows)
                {
                    // Values are joined with their default ToString, so DBNull becomes an empty
                    // field and dates follow the current culture.
                    sb.AppendLine(string.Join("\t", r1.ItemArray));
                }

                // Encoding.UTF8 writes a byte-order mark at the start of the file.
                File.WriteAllText(@"c:\temp\ceres\oiswellbores.tab", sb.ToString(), Encoding.UTF8);
            }
        }

        /// <summary>
        /// Runs in two phases. It first checks that every well row from GetTableSmbWell has an
        /// estimate and logs each miss. It then calls GetDailyData for wells that have an actual
        /// drilling start after the cutoff and no end, and times the whole run.
        /// </summary>
        private static void TestDayDepthApi()
        {
            var start = DateTime.Now;

            using (var ctx = QualaraDataHelper.CreateWellsiteContext(null))
            {
                var dataSource = ctx.GetTableSmbWell(Identity);

                var estimates = dataSource
                    .Select(f => new { f.uidSmbWell, f.profileType, f.offsetActual, f.DrillRig })
                    .ToArray()
                    ;
                foreach (var estimate in estimates)
                {
                    // Only a null result matters here; the estimate itself is not used.
                    var e2 = QualaraAnaliticHelperEx.GetEstimate(ctx, Identity, estimate.uidSmbWell);
                    if (e2 == null)
                        QualaraHelper.WriteEntry(Log, "Estimate not found: " + estimate);
                }
                // Flushing here writes the missing-estimate entries before the slower timing loop
                // starts.
                QualaraHelper.FlushLog();

                // The two Where calls combine as AND, and Skip(2) drops the first two rows in
                // whatever order the database returns them.
                var wellIds = ctx.GetTable<TblSmbWell>()
                    .Where(f => f.drillBeginActual > new DateTime(2015, 12, 1))
                    .Where(f => f.drillEndActual == null)
                    .Select(f => new { f.uidSmbWell, f.localityName, f.clusterName, f.wellName })
                    .Skip(2)
                    .ToArray()
                    ;
                // Resetting the counter makes the average below use only the calls made in this
                // run.
                _callCount = 0;
                foreach (var wellId in wellIds)
                {
                    Console.WriteLine("L: {0}; C: {1}; W: {2}", wellId.localityName, wellId.clusterName, wellId.wellName);
                    var wellInfo = QualaraAnaliticHelperEx.GetDailyData
                    (
                        ctx, Identity, "ru-RU",
                        wellId.uidSmbWell, true, true, true, true, true
                        , 200, 200, 200, 40, 2, 2, true
                    );
                    ++_callCount;
                    Console.WriteLine(wellInfo.BitPositions.Length);
                    // A non-empty bit-position array is printed as JSON; an empty one prints only
                    // its length of 0.
                    if (wellInfo.BitPositions.Length != 0)
                        Console.WriteLine(wellInfo.BitPositions.FormatJson());
                }
                // The elapsed time starts before the estimate check, so the average includes that
                // phase too. For example, 60 seconds over 30 calls prints 2.00.
                var stop = DateTime.Now - start;
                Console.WriteLine("Общее время выполнения, сек: {0:F2}", stop.TotalSeconds);
                Console.WriteLine("В среднем на запрос, сек: {0:F2}", stop.TotalSeconds / _callCount);
            }
        }
    }
}
