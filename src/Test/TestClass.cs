/*
 * Manual test drivers that render reports and run maintenance or integration actions by hand. Each
 * report method builds a request from a fixed report id, a period and a list of structure object
 * ids. It passes the request to the report helper, writes the returned bytes under c:\temp with a
 * name made from the report name plus the returned format, and launches that file. TestAll walks a
 * table of described actions, asks about each in turn, and runs only the confirmed ones through a
 * wrapper, flushing the logs after each. TestPlanReports chains five other tests in a fixed order.
 */
using Qualara.Db.Integration.Smb;
using System;
using System.Diagnostics;

namespace dornenix.Test
{
	// Tests of Scheduler
	static partial class TestClass
	{
        private static Int32 _callCount;

        /// <summary>
        /// Renders one report for a single company object over one calendar month. The steps here
        /// are repeated, with other inputs, by every report method in this class.
        /// </summary>
        public static void TestRep()
        {
            // ReportID selects which report definition the helper renders. DateFrom and
            // InclusiveDateTo bound the period, and the second name marks its end date as
            // included. ObjectsType is set to the company member of v_company_structure, which
            // describes the ids in Objects. ReportName is later used as the output file name.
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("CEF9D3CF-A1ED-48F8-BFCB-FB8755307EC2"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2019, 1, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("994cfe78-6da9-4c8c-b64d-e5bd615c1f30") },
                CreatorName = @"CORP\user_a",
                ReportName = "Форма ежемесячной отчетности Северное янв 2019",
                Args = @""
            };

            // CreatorName is passed twice: once inside reportData and once as a separate argument.
            // The returned object supplies Body, the bytes written to disk, and Format, the text
            // appended to the file name.
            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            // Format is appended after Path.Combine with no separator, so it must carry its own
            // dot. For example, a ReportName of "Оперативный отчет" with a Format of ".xlsx" gives
            // c:\temp\Оперативный отчет.xlsx. A report name containing characters that are not
            // allowed in file names makes the path or the write throw.
            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            // WriteAllBytes creates the file or replaces an existing one of the same name, so
            // rerunning a test overwrites its earlier output. If c:\temp does not exist, the call
            // throws DirectoryNotFoundException and the file is never launched.
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            // Process.Start is handed the path of the written file so it opens for inspection. The
            // method returns without waiting for whatever it launched.
            Process.Start(outputPath);
        }

        /// <summary>
        /// Uses the same single object and the same month as TestRep, with a different ReportID and
        /// name. Comparing the two outputs isolates the effect of the report definition alone.
        /// </summary>
        public static void TestOperativeReport()
        {
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("1B648CAC-3494-4B1A-B6F8-ED948B8F33E7"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2019, 1, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("994cfe78-6da9-4c8c-b64d-e5bd615c1f30") },
                CreatorName = @"CORP\user_a",
                ReportName = "Оперативный отчет",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// Uses one company object that is not the one in TestRep, over a month of an earlier year.
        /// The file is named from its own ReportName, so it never collides with the other outputs.
        /// </summary>
        public static void TestTEP()
        {
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("1dbd0cba-c05e-47ca-abdd-dbf378dc17f2"),
                DateFrom = new DateTime(2018, 1, 1),
                InclusiveDateTo = new DateTime(2018, 1, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("C595159E-E644-4EA9-85A4-B6B461DDC3A3") },
                CreatorName = @"CORP\user_b",
                ReportName = "ТЭП Южное 2018",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// Requests the report for five company objects at once over one month. The same five-id
        /// list, in the same order, appears in most methods below, so changing one copy does not
        /// change the others.
        /// </summary>
        public static void TestBER1()
        {
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("713533b7-c007-4a17-8888-308d953faf05"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2019, 1, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("C595159E-E644-4EA9-85A4-B6B461DDC3A3"), new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661"), new Guid("994CFE78-6DA9-4C8C-B64D-E5BD615C1F30"), new Guid("EC6E7C71-C15A-40DE-ACBB-831A819B2005"), new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD") },
                CreatorName = @"CORP\user_b",
                ReportName = "БЭР1 5ДО 2019",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// Same five objects and month as TestBER1, with a different ReportID and name. The two
        /// outputs can therefore be laid side by side.
        /// </summary>
        public static void TestBER2()
        {
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("AE97BF42-31F6-4B18-8A61-18F70ECE4066"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2019, 1, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("C595159E-E644-4EA9-85A4-B6B461DDC3A3"), new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661"), new Guid("994CFE78-6DA9-4C8C-B64D-E5BD615C1F30"), new Guid("EC6E7C71-C15A-40DE-ACBB-831A819B2005"), new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD") },
                CreatorName = @"CORP\user_b",
                ReportName = "БЭР2 5ДО 2019",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// Another report over the shared five-object list and the same month. The output file name
        /// differs from TestBER1 and TestBER2 only through ReportName.
        /// </summary>
        public static void TestBER4()
        {
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("B42E7B6B-337D-40D4-9CB2-6049CB3EF0E6"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2019, 1, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("C595159E-E644-4EA9-85A4-B6B461DDC3A3"), new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661"), new Guid("994CFE78-6DA9-4C8C-B64D-E5BD615C1F30"), new Guid("EC6E7C71-C15A-40DE-ACBB-831A819B2005"), new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD") },
                CreatorName = @"CORP\user_b",
                ReportName = "БЭР4 5ДО 2019",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// Limits the request to one object, the id that heads the five-object list used by the
        /// multi-company tests. This gives a single-company run of the same kind of data.
        /// </summary>
        public static void TestDBandVR()
        {
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("B0C5EC79-910B-4652-ABFF-013B8148F2E0"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2019, 1, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("C595159E-E644-4EA9-85A4-B6B461DDC3A3") },
                CreatorName = @"CORP\user_b",
                ReportName = "ДБиВР 5ДО 2019",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// Like TestDBandVR, it uses only the first id of the five-object list with a different
        /// ReportID. The output goes to its own file.
        /// </summary>
        public static void TestNPZ()
        {
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("CE6C52BC-C79C-4AF9-9569-20F83E36AB04"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2019, 1, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("C595159E-E644-4EA9-85A4-B6B461DDC3A3") },
                CreatorName = @"CORP\user_b",
                ReportName = "НПЗ 5ДО 2019",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// Renders over the full five-object list for one month. The long report name becomes the
        /// file name unchanged, so it must stay within file-name rules.
        /// </summary>
        public static void TestDrillOperInfo()
        {
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("3B816F6C-1AEB-4D8B-96A2-47CC415DC228"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2019, 1, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("C595159E-E644-4EA9-85A4-B6B461DDC3A3"), new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661"), new Guid("994CFE78-6DA9-4C8C-B64D-E5BD615C1F30"), new Guid("EC6E7C71-C15A-40DE-ACBB-831A819B2005"), new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD") },
                CreatorName = @"CORP\user_b",
                ReportName = "Оперативная информация по бурению 5ДО 2019",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// Uses the shared five-object list with its own ReportID. The report name contains spaces,
        /// which Path.Combine keeps as they are in the output path.
        /// </summary>
        public static void TestZbsUglubl()
        {
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("D68C0423-428D-4EF2-9D32-CA84C35D2CEF"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2019, 1, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("C595159E-E644-4EA9-85A4-B6B461DDC3A3"), new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661"), new Guid("994CFE78-6DA9-4C8C-B64D-E5BD615C1F30"), new Guid("EC6E7C71-C15A-40DE-ACBB-831A819B2005"), new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD") },
                CreatorName = @"CORP\user_b",
                ReportName = "Отчет по строительству скважин ЗБС УГЛУБЛ 5ДО 2019",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// Uses the shared five-object list and month. The method name contains Cyrillic letters
        /// and an underscore, which C# accepts in identifiers.
        /// </summary>
        public static void TestППДН7_БУР()
        {
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("234E7F1A-DFF2-4D6A-9EB4-2BF9D610CCFA"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2019, 1, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("C595159E-E644-4EA9-85A4-B6B461DDC3A3"), new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661"), new Guid("994CFE78-6DA9-4C8C-B64D-E5BD615C1F30"), new Guid("EC6E7C71-C15A-40DE-ACBB-831A819B2005"), new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD") },
                CreatorName = @"CORP\user_b",
                ReportName = "ППДн7Бур 5ДО 2019",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// Sits next to TestППДН7_БУР with the same objects and period but a different ReportID.
        /// Each writes to its own file, so running both keeps both outputs.
        /// </summary>
        public static void TestППДН7_ЗБС()
        {
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("5E66D281-131E-4BD5-980B-3F62D21A698F"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2019, 1, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("C595159E-E644-4EA9-85A4-B6B461DDC3A3"), new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661"), new Guid("994CFE78-6DA9-4C8C-B64D-E5BD615C1F30"), new Guid("EC6E7C71-C15A-40DE-ACBB-831A819B2005"), new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD") },
                CreatorName = @"CORP\user_b",
                ReportName = "ППДН7 ЗБС 5ДО 2019",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// Another multi-company run over the same five ids and month. Only ReportID and ReportName
        /// differ from its neighbours.
        /// </summary>
        public static void TestСводнНормПлан()
        {
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("EFAC9D2D-55C2-4FE9-B698-88B093F9D4B8"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2019, 1, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("C595159E-E644-4EA9-85A4-B6B461DDC3A3"), new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661"), new Guid("994CFE78-6DA9-4C8C-B64D-E5BD615C1F30"), new Guid("EC6E7C71-C15A-40DE-ACBB-831A819B2005"), new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD") },
                CreatorName = @"CORP\user_b",
                ReportName = "СводнНормПлан 5ДО 2019",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// Same five-object input with its own ReportID. The file name is taken from ReportName
        /// plus the returned Format.
        /// </summary>
        public static void TestШтрафы()
        {
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("212B954D-E427-4672-919A-657CDF486DDC"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2019, 1, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("C595159E-E644-4EA9-85A4-B6B461DDC3A3"), new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661"), new Guid("994CFE78-6DA9-4C8C-B64D-E5BD615C1F30"), new Guid("EC6E7C71-C15A-40DE-ACBB-831A819B2005"), new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD") },
                CreatorName = @"CORP\user_b",
                ReportName = "Штрафы 5ДО 2019",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// Same five objects and month as the tests above it. The file name is built in the same
        /// way from ReportName and Format.
        /// </summary>
        public static void TestДинамикаНачислений()
        {
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("E4BE9C89-5A7B-4E1E-8C1C-8CCFC133E685"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2019, 1, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("C595159E-E644-4EA9-85A4-B6B461DDC3A3"), new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661"), new Guid("994CFE78-6DA9-4C8C-B64D-E5BD615C1F30"), new Guid("EC6E7C71-C15A-40DE-ACBB-831A819B2005"), new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD") },
                CreatorName = @"CORP\user_b",
                ReportName = "ДинамикаНачислений 5ДО 2019",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// Last of the five-object tests. Its report name contains a space that carries into the
        /// output file name.
        /// </summary>
        public static void TestИтогиКапвложений()
        {
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("FC46BE61-61CD-4CB4-A8BC-205AB05BD4AB"),
                DateFrom = new DateTime(2019, 1, 1),
                InclusiveDateTo = new DateTime(2019, 1, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("C595159E-E644-4EA9-85A4-B6B461DDC3A3"), new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661"), new Guid("994CFE78-6DA9-4C8C-B64D-E5BD615C1F30"), new Guid("EC6E7C71-C15A-40DE-ACBB-831A819B2005"), new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD") },
                CreatorName = @"CORP\user_b",
                ReportName = "Итоги Капвложений 5ДО 2019",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// The period here is December 2019.
        /// </summary>
        public static void TestEtalon()
        {
            // Requests the report only for the second id of the shared five-object list, over the
            // full month given by DateFrom and InclusiveDateTo.
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = new Guid("5934E40B-D335-43ED-99A7-5F698B426EFB"),
                DateFrom = new DateTime(2019, 12, 1),
                InclusiveDateTo = new DateTime(2019, 12, 31),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661") },
                CreatorName = @"CORP\user_b",
                ReportName = "Эталонный отчет тест",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// Differs from the other report tests in two ways: the report id is read from a named
        /// static member of the report helper rather than a literal Guid, and DateFrom equals
        /// InclusiveDateTo, so the period is a single day.
        /// </summary>
        public static void TestDrillRate()
        {
            // Objects is an empty array here rather than null. Every other test passes at least
            // one id.
            var reportData = new qualara.Api.ReportData()
            {
                Dbid = Guid.Empty,
                ReportID = qualara.reports.QualaraReportHelper.РейтингДоПоБурению,
                DateFrom = new DateTime(2019, 5, 1),
                InclusiveDateTo = new DateTime(2019, 5, 1),
                ObjectsType = v_company_structure.company,
                Objects = new Guid[] { },
                CreatorName = @"CORP\user_b",
                ReportName = "Рейтинг ДО",
                Args = @""
            };

            var reportInfo = qualara.reports.QualaraReportHelper.CreateQualaraReport(reportData, reportData.CreatorName);

            String outputPath = System.IO.Path.Combine(@"c:\temp\", reportData.ReportName) + reportInfo.Format;
            System.IO.File.WriteAllBytes(outputPath, reportInfo.Body);
            Process.Start(outputPath);
        }

        /// <summary>
        /// Interactive runner: each described action is offered in order and runs only if the user
        /// confirms it, so any subset can be chosen in one session.
        /// </summary>
        public static void TestAll()
        {
            // Each tuple pairs the prompt text with a parameterless static method used as an
            // Action. Some are local methods of this partial class and others are helper methods.
            // The array order is the order of the prompts, so a new entry needs a method with no
            // parameters and no return value.
            var allTests = new Tuple<String, Action>[]
            {
                new Tuple<String, Action>("Провести очистку некорректный данных БД QUALARA", DorneNixHelper.CleanupData),
                new Tuple<String, Action>("Загрузить данные из SQL-файлов", LoadSapData2),
                new Tuple<String, Action>("Обновить таблицу СПП-элементов", UpdateSapSpps),
                new Tuple<String, Action>("Пересчитать категории затрат", qualara.Helpers.QualaraIntegrationHelper.UpdateCostCategories),
                new Tuple<String, Action>("Отправить уведомления о несопоставленных затратах", qualara.Helpers.QualaraIntegrationHelper.SendNotificationCosts),
                new Tuple<String, Action>("Отправить уведомлений о несопоставленных договорах", qualara.Helpers.QualaraIntegrationHelper.CheckContractNotification),
                new Tuple<String, Action>("Отправить уведомления о необходимости загрузки документов ответственным лицам", qualara.Helpers.QualaraIntegrationHelper.CheckDocumentLoadedNotification),
                new Tuple<String, Action>("Отправить уведомления о несопоставленных SPP", qualara.Helpers.QualaraIntegrationHelper.SendAlarmsSppNotification),
                new Tuple<String, Action>("Обновить данные ОИС", qualara.Helpers.QualaraIntegrationHelper.UpdateProductionFacilities),
                new Tuple<String, Action>("Сопоставить объекты SAP и СМБ", TestTechPlace2Iprc),
                new Tuple<String, Action>("Сопоставить объекты OIS Production и СМБ", qualara.Helpers.QualaraIntegrationHelper.MatchSmbOisProductions),
                new Tuple<String, Action>("Обновить подрядчиков САП", qualara.Helpers.QualaraIntegrationHelper.UpdateSapContractors),
                new Tuple<String, Action>("Сопоставление подрядчиков САП и СМБ", qualara.Helpers.QualaraIntegrationHelper.MatchSmbSapContractors),
                new Tuple<String, Action>("Обновить данные НСИ", qualara.Helpers.QualaraIntegrationHelper.UpdateNsiAttributes),
                new Tuple<String, Action>("Формирование суточных данных", qualara.Helpers.QualaraIntegrationHelper.FormationDayVerstka),
                new Tuple<String, Action>("Удалить дубли в данных SAP", qualara.Helpers.QualaraIntegrationHelper.DeleteSapDuplicates),
                new Tuple<String, Action>("Удалить дубли в данных СЭД Lotus", qualara.Helpers.QualaraIntegrationHelper.DeleteLotusDuplicates),
                new Tuple<String, Action>("Тестирование АПИ аналитики", TestAnalitycsApi),
                new Tuple<String, Action>("Экспорт/Импорт данных ППП", qualara.Helpers.QualaraIntegrationHelper.ExportImportPpp),
                new Tuple<String, Action>("Тестирование АПИ планирования", TestPlanApi),
                new Tuple<String, Action>("Web2Xlsx", Web2Xlsx),
                new Tuple<String, Action>("Тестирование АПИ карточки подрядчика", TestContractorCard2),
                new Tuple<String, Action>("Определение ЗБС", DorneNixHelper.DetectZbs),
                new Tuple<String, Action>("Привязка отвязавшихся НЗ Восточное", FixOrnNarZakaz),
                new Tuple<String, Action>("Привязка договоров и доп.соглашений", qualara.Helpers.QualaraIntegrationHelper.SetContractDocProperties),
                new Tuple<String, Action>("Тестирование 'Наряд-Заказ'", TestNarZakaz),
                new Tuple<String, Action>("Тест АПИ документации и видеоуроков", TestDocLessons),
                new Tuple<String, Action>("Тестирование 'Глубина-День'", TestDayDepthApi)
            };

            var index = 1;  // не все тесты надо запускать, поэтому спрашиваем по номерам
            // Entries are offered strictly in array order, so inserting an entry shifts the number
            // shown for every entry after it.
            foreach (var pair in allTests.WithIndex())
            {
                // Only the tuple itself is used from the pair. Item1 is the prompt text and Item2
                // is the action.
                var tuple = pair.Item;
                // index is incremented before it is passed, so the first entry is shown as 2, the
                // second as 3, and so on. The action runs only when PromptUserYesNo returns true.
                if (PromptUserYesNo(++index, tuple.Item1))
                {
                    // The action is passed to SafeExecute instead of being called directly, and
                    // whatever SafeExecute returns is printed after "Done: " through ToString.
                    Console.WriteLine($"Done: " + qualara.Helpers.QualaraHelper.SafeExecute(tuple.Item2).ToString());
                    // Both logs are flushed after each confirmed action and before the next
                    // prompt, so one action's log output is written before the user decides on the
                    // next. Declined entries trigger no flush.
                    qualara.Helpers.QualaraHelper.FlushLog();
                    qualara.Helpers.QualaraDataHelper.FlushDbLog();
                }
            }
        }

        /// <summary>
        /// Runs five plan report tests one after another in a fixed order. There is no try block,
        /// so an exception in any of them stops the ones after it.
        /// </summary>
        public static void TestPlanReports()
        {
            // Each call runs to completion before the next starts, because the calls are plain
            // sequential statements.
            TestOperGraf();
            TestPrb();
            TestSravnGraphStrva();
            TestGraphStroit();
            TestOperGrafAllYears();
        }
    }
}
