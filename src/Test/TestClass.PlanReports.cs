/*
 * Each report test fills a ReportData request with a fixed period, object type, object list,
 * creator and optional JSON Args, passes it to QualaraReportHelper.CreateQualaraReport, writes the
 * returned body under c:\temp and opens the file. Every report test repeats that same three-step
 * tail, so a change to where output goes must be made in all of them. The remaining helpers are
 * separate utilities: a scan of current drill plans that builds safe export file names, a loader
 * that copies a whole table into DataRepository, a console yes/no prompt, and a factory for an
 * HttpClient that authenticates as the current Windows user.
 */
using BLToolkit.Mapping;
using qualara;
using qualara.Api;
using qualara.DrillPlan;
using qualara.Helpers;
using qualara.Models;
using qualara.reports;
using Qualara.Db;
using Qualara.Db.Integration.Smb;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Mapping;
using Newtonsoft.Json;
using qualara.model.Reports;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Transactions;
using DrillProject.Data;
using BLToolkit.Data;
using DrillProject.Data.Base;
using DrillProject.Data.Common;
using CodeJam.Strings;
using CodeJam.Collections;
using DrillProject.Data.Drilling;

namespace dornenix.Test
{
    internal static partial class TestClass
    {
        public static void TestOperGraf()
        {
            // Args is a JSON string handed over as is; its Years array lists whole years
            // independently of DateFrom and InclusiveDateTo, and CompareWithPlan is null here, so
            // no second plan is named for comparison.
            ReportData reportInfo = new ReportData
            {
                ReportID = new Guid("62FC84E2-DAF2-4DD5-A57B-0529F909DE6C"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2020, 12, 31),
                ObjectsType = new Guid("29B9FB98-569A-4FD2-957A-4F35E5227A1F"), //СКАЖИНЫ
                Objects = new [] { new Guid("e849f5a4-7b7e-40cf-97ee-e5f2356d37c1") }, //Арчинское
                CreatorName = @"CORP\ivanov.ia",
                ReportName = "Оперативный график бурения скважин",
                Args = "{\"CompareWithPlan\":null,\"Years\":[2019,2020],\"GroupMode\":0,\"GroupModeSec\":0,\"VisibleWorks\":0,\"ActualizationDate\":\"2019-12-18T16:59:06.6048513+03:00\",\"WithFact\":true,\"Clusters\":[\"19acec8d-b8dd-4d46-926c-8cd2a6f4d6bb\",\"23617e49-7d40-a5fc-3274-b4a6dfaf1411\",\"6b955002-5c19-a2f8-9ccf-6130f7a163f3\",\"31edb54d-c3de-d030-0108-dc38fee20cad\",\"b25c8e2e-e1b5-c96e-2cf2-31e33f573257\",\"4f552d9a-20eb-31b2-ae20-bdd39825d3c0\",\"9fc2ea3f-dc0f-4314-ee00-554a89689a05\"],\"Fields\":[\"271ca379-8370-4325-84a0-bb13ebfecba4\",\"952ce658-488b-4695-8479-9fac05e07902\",\"b78ea7cc-3828-4758-80c6-31ccb926c8b4\",\"bbde4e07-a337-4c2f-a364-917b28c363e8\"],\"Wells\":[],\"WellParts\":[]}"
            };
            // The creator name is passed both inside the request and as a separate argument, and
            // the returned ReportInfo supplies both the file body and the format suffix used
            // below.
            ReportInfo report = QualaraReportHelper.CreateQualaraReport(reportInfo, reportInfo.CreatorName);
            // Format is appended with no separator, so any dot comes from Format itself: a name of
            // A and a Format of .xlsx give c:\temp\A.xlsx.
            var fName = Path.Combine(@"c:\temp\", reportInfo.ReportName) + report.Format;
            File.WriteAllBytes(fName, report.Body);
            // Process.Start is given the document path, not a program, so the file is opened with
            // whatever handler the shell associates with its extension.
            Process.Start(fName);
        }

        public static void TestOperGrafAllYears()
        {
            // This case differs from the previous one in spanning three Years and in carrying an
            // explicit Period flag set to false in Args.
            ReportData reportInfo = new ReportData
            {
                ReportID = new Guid("EEB8B4BE-1970-401F-A04C-E790C7CF342F"),
                DateFrom = new DateTime(2018, 1, 1),
                InclusiveDateTo = new DateTime(2020, 12, 31),
                ObjectsType = new Guid("29B9FB98-569A-4FD2-957A-4F35E5227A1F"), //СКАЖИНЫ
                Objects = new[] { new Guid("6b0e883c-d753-41a4-ae49-1d08c376c420") },
                CreatorName = @"CORP\ivanov.ia",
                ReportName = "Оперативный график бурения скважин (все года)",
                Args = "{\"CompareWithPlan\":null,\"Years\":[2018,2019,2020],\"GroupMode\":0,\"GroupModeSec\":0,\"VisibleWorks\":0,\"ActualizationDate\":\"2020-02-12T16:38:03.4122862+03:00\",\"WithFact\":true,\"Period\":false,\"Clusters\":[\"3147f75a-cbc1-4ee0-8e0d-2a3a916c92ba\",\"e212704f-6327-58bb-2791-41c76bf167c7\"],\"Fields\":[\"d329d46a-8427-4459-b586-faae212837e0\"],\"Wells\":[],\"WellParts\":[]}"
            };
            ReportInfo report = QualaraReportHelper.CreateQualaraReport(reportInfo, reportInfo.CreatorName);
            var fName = Path.Combine(@"c:\temp\", reportInfo.ReportName) + report.Format;
            File.WriteAllBytes(fName, report.Body);
            Process.Start(fName);
        }

        public static void TestPrb()
        {
            ReportData reportInfo = new ReportData
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("CE7019E2-BC91-431A-8B1A-A2EAFA32C849"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2020, 1, 1),
                ObjectsType = new Guid("29b9fb98-569a-4fd2-957a-4f35e5227a1f"), //СКАЖИНЫ
                Objects = new[] { new Guid("c7f3a25d-0741-4235-9400-f660c073c58d") },
                CreatorName = @"CORP\petrov_pp",
                ReportName = "График ПРБ",
                Args = "{\"CompareWithPlan\":null,\"Years\":[2019],\"GroupMode\":0,\"GroupModeSec\":0,\"VisibleWorks\":0,\"ActualizationDate\":\"2019-08-08T11:48:59.3073968+03:00\",\"WithFact\":true,\"Clusters\":[\"ea6fca97-ae25-43da-be2c-f85e5aa654c8\",\"1e166ae3-cf43-46bb-a023-0f96d5179400\"],\"Fields\":[\"952ce658-488b-4695-8479-9fac05e07902\",\"bbde4e07-a337-4c2f-a364-917b28c363e8\"],\"Wells\":[],\"WellParts\":[]}"
            };
            ReportInfo report = QualaraReportHelper.CreateQualaraReport(reportInfo, reportInfo.CreatorName);
            var fName = Path.Combine(@"c:\temp\", reportInfo.ReportName) + report.Format;
            File.WriteAllBytes(fName, report.Body);
            Process.Start(fName);
        }

        public static void TestSravnGraphStrva()
        {
            // Unlike the other schedule reports, CompareWithPlan carries a plan Guid and GroupMode
            // is 1, and single Wells and WellParts entries narrow the selection.
            ReportData reportInfo = new ReportData
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("15F159FF-D58E-4468-8FE8-8CB9337464E1"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2019, 12, 31),
                ObjectsType = new Guid("29B9FB98-569A-4FD2-957A-4F35E5227A1F"), //СКАЖИНЫ
                Objects = new[] { new Guid("1cdcbb38-8b92-4921-963e-fc89ba86e857") },
                CreatorName = @"CORP\ivanov.ia",
                ReportName = "Сравнение графиков строительства скважин",
                Args = "{\"CompareWithPlan\":\"1b3e0c69-8178-4571-8ac9-0873fe87a44e\",\"Years\":[2019],\"GroupMode\":1,\"GroupModeSec\":0,\"VisibleWorks\":0,\"ActualizationDate\":\"2019-12-12T14:24:37.26489+03:00\",\"WithFact\":true,\"Clusters\":[\"8df9a4d9-b782-b1ae-d30a-6c586e723cdd\",\"50fe95a5-89d2-fceb-c197-40ce76586d7d\",\"018dee49-5604-9c9a-d137-9dac0b7364c3\",\"2204508b-c191-642f-864e-22a430548c43\",\"98b7e48a-650c-f635-2169-4f523c7f2bf1\",\"6a2cef24-bae1-9958-af27-1f7a02eb5f55\",\"e3c5b72c-5716-ebfc-2a9e-b976488845f5\",\"4d47807b-323c-6bdd-1345-be56519d75fb\",\"af6e7a53-cdce-05a6-ba53-09d18894d2ce\",\"25412c54-d7a7-5be9-c530-bd98dcd015d3\",\"df9d7d11-7a51-e183-6f7e-a3c1a4aa5251\",\"51504e61-b64b-d387-d0ed-0cfcdfecf442\",\"92853c74-c73e-166a-8b86-717e33f82903\",\"2f4cffc6-76c1-724a-abae-e00ee7b21169\"],\"Fields\":[\"82781a18-f5fd-a2e5-31c6-c267c7229ac4\",\"aa359808-2600-c14c-8bb0-0da238b47679\"],\"Wells\":[\"760a30d9-756a-1e10-0fc4-bc7bacd54f80\"],\"WellParts\":[\"1dc3f69b-514d-78cd-061d-9e638a0e8bb3\"]}"
            };
            ReportInfo report = QualaraReportHelper.CreateQualaraReport(reportInfo, reportInfo.CreatorName);
            var fName = Path.Combine(@"c:\temp\", reportInfo.ReportName) + report.Format;
            File.WriteAllBytes(fName, report.Body);
            Process.Start(fName);
        }

        public static void TestGraphStroit()
        {
            ReportData reportInfo = new ReportData
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("0E3340BD-B794-4824-9588-AF747319D3F9"),
                DateFrom = new DateTime(2018, 1, 1),
                InclusiveDateTo = new DateTime(2019, 12, 31),
                ObjectsType = new Guid("29B9FB98-569A-4FD2-957A-4F35E5227A1F"), //СКАЖИНЫ
                Objects = new[] { new Guid("3acb0593-32b2-42c9-8a46-80fdb625bf0c") },
                CreatorName = @"CORP\ivanov.ia",
                ReportName = "График строительства скважин ЭБ",
                Args = "{\"CompareWithPlan\":null,\"Years\":[2018,2019,2020],\"GroupMode\":0,\"GroupModeSec\":0,\"VisibleWorks\":0,\"ActualizationDate\":\"2020-01-21T09:19:52.0238517+03:00\",\"WithFact\":true,\"Clusters\":[\"3ffb9223-9b64-cf2c-423d-843039055228\",\"661ddbe8-003f-6963-959d-7cb757e2a3eb\"],\"Fields\":[\"d88fdf4f-5960-4d8c-a80e-836d9ea594fd\",\"d936b32d-287b-48d3-847e-22f1f4d95d3a\"],\"Wells\":[\"65d38a3c-f4db-4a89-9adf-5687ab798f5b\"],\"WellParts\":[\"e1c1b2a4-b845-05d7-050f-e6069b150946\"]}"
            };
            ReportInfo report = QualaraReportHelper.CreateQualaraReport(reportInfo, reportInfo.CreatorName);
            var fName = Path.Combine(@"c:\temp\", reportInfo.ReportName) + report.Format;
            File.WriteAllBytes(fName, report.Body);
            Process.Start(fName);
        }

        public static void TestKPE()
        {
            // The KPE cases take the report id from a named constant on QualaraReportHelper and a
            // company object type instead of literal Guids, and send no Args at all.
            ReportData reportInfo = new ReportData
            {
                Dbid = Guid.Empty,
                ReportID = QualaraReportHelper.КПЭ_По_Бурению_И_ЗБС,
                DateFrom = new DateTime(2019, 1, 31),
                InclusiveDateTo = new DateTime(2019, 2, 1),
                ObjectsType = v_company_structure.company, //ПРЕДПРИЯТИЯ
                Objects = new Guid[] { new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661") },
                CreatorName = @"CORP\petrov_pp",
                ReportName = "КПЭ_По_Бурению_И_ЗБС"
            };
            ReportInfo report = QualaraReportHelper.CreateQualaraReport(reportInfo, reportInfo.CreatorName);
            var fName = Path.Combine(@"c:\temp\", reportInfo.ReportName) + report.Format;
            File.WriteAllBytes(fName, report.Body);
            Process.Start(fName);
        }

        public static void TestKPE2()
        {
            // Same request as TestKPE except for the company and an end date stretched to the end
            // of February; the distinct ReportName keeps the output from overwriting the first
            // run.
            ReportData reportInfo = new ReportData
            {
                Dbid = Guid.Empty,
                ReportID = QualaraReportHelper.КПЭ_По_Бурению_И_ЗБС,
                DateFrom = new DateTime(2019, 1, 31),
                InclusiveDateTo = new DateTime(2019, 2, 28),
                ObjectsType = v_company_structure.company, //ПРЕДПРИЯТИЯ
                Objects = new Guid[] { new Guid("994CFE78-6DA9-4C8C-B64D-E5BD615C1F30") },
                CreatorName = @"CORP\petrov_pp",
                ReportName = "КПЭ_По_Бурению_И_ЗБС2"
            };
            ReportInfo report = QualaraReportHelper.CreateQualaraReport(reportInfo, reportInfo.CreatorName);
            var fName = Path.Combine(@"c:\temp\", reportInfo.ReportName) + report.Format;
            File.WriteAllBytes(fName, report.Body);
            Process.Start(fName);
        }
        public static void TestKPE3()
        {
            // DateFrom and InclusiveDateTo are the same day, so this run covers a single-day
            // period.
            ReportData reportInfo = new ReportData
            {
                Dbid = Guid.Empty,
                ReportID = QualaraReportHelper.КПЭ_По_Бурению_И_ЗБС,
                DateFrom = new DateTime(2019, 7, 16),
                InclusiveDateTo = new DateTime(2019, 7, 16),
                ObjectsType = v_company_structure.company, //ПРЕДПРИЯТИЯ
                Objects = new Guid[] { new Guid("C595159E-E644-4EA9-85A4-B6B461DDC3A3") },
                CreatorName = @"CORP\petrov_pp",
                ReportName = "КПЭ_По_Бурению_И_ЗБС3"
            };
            ReportInfo report = QualaraReportHelper.CreateQualaraReport(reportInfo, reportInfo.CreatorName);
            var fName = Path.Combine(@"c:\temp\", reportInfo.ReportName) + report.Format;
            File.WriteAllBytes(fName, report.Body);
            Process.Start(fName);
        }

        private static void TestDrillProjectExport(IIdentity identity)
        {
            // The export target directory is made ready before the database context is opened.
            if (!Directory.Exists(@"c:\temp\dp_exchange\"))
            {
                Directory.CreateDirectory(@"c:\temp\dp_exchange\");
            }

            // The using block disposes the wellsite context after every plan has been processed.
            using (var context = QualaraDataHelper.CreateWellsiteContext())
            {
                // Only plans with no obsolescence time and a non-null year are taken, and only
                // dbid, year and name are projected; ToArray finishes the query before the loop
                // issues further queries on the same context.
                var plans = context.GetTable<QUALARA_v_drill_plan>()
                    .Where(f => f.timeObsolete == null)
                    .Where(f => f.year != null)
                    .Select(f => new QUALARA_v_drill_plan {dbid = f.dbid, year = f.year, name = f.name})
                    .ToArray();
                foreach (var plan in plans)
                {
                    // Planned well information is fetched per plan with the caller's identity;
                    // plans for which it returns nothing are skipped.
                    var wellInfos = QualaraDataHelper.GetPlannedWellInfos(context, identity, planId : plan.dbid);
                    if (wellInfos.Any())
                    {
                        // Aggregate starts from the plan name and replaces every character that
                        // Windows forbids in file names with an underscore, so A/B becomes A_B;
                        // plan.name must be non-null because the first Replace is called on it.
                        var illegalCharInFileName = Path.GetInvalidFileNameChars().Aggregate(plan.name, (current, ch) => current.Replace(ch, '_'));
                        var fileName = Path.Combine(@"c:\temp\dp_exchange\", illegalCharInFileName) + ".xlsx";
                    }
                }
            }
        }

        /// <summary>
        /// Reads the entire table for T through the BLToolkit manager into memory, wraps it in an
        /// EditableListEx and registers it in DataRepository under typeof(T); the class constraint
        /// matches the requirements of GetTable and the list type.
        /// </summary>
        private static void AddData2Reps<T>(DbManager mgr) where T : class
        {
            DataRepository.AddData(typeof(T), new EditableListEx<T>(mgr.GetTable<T>().ToList()));
        }

        /// <summary>
        /// Prints a numbered question naming the action and returns true only when the typed answer
        /// begins with Y or y, so Y, yes and Yep give true while n, an empty line, a leading space
        /// before yes, or end of input (a null line) give false.
        /// </summary>
        internal static bool PromptUserYesNo(int num, string actionName)
        {
            Console.WriteLine($"{num}. Выполнить \"{actionName}\" (Yes/No)");
            var answer = Console.ReadLine();
            return answer != null && (answer == "Y" || answer == "y" || answer.StartsWith("Y",
                       StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Returns a new client on each call; the caller owns it, and disposing it also disposes
        /// the handler created here.
        /// </summary>
        private static HttpClient CreateHttpClient()
        {
            // UseDefaultCredentials makes the handler answer authentication challenges with the
            // credentials of the account running the process.
            var handler = new HttpClientHandler {UseDefaultCredentials = true};
            return new HttpClient(handler)
            {
                BaseAddress = new Uri("http://localhost/crsreport/api"),
                Timeout = TimeSpan.FromSeconds(600)
            };
        }

    }
}
