/*
 * xUnit tests that drive the program from outside. They start a copy of it in console mode with
 * scripted answers, call members of TestClass and PvWinService by reflection through Support, and
 * check the console output and the rows the program leaves in the test database. Each test that
 * checks table contents first deletes those tables, so it sees only its own rows, while the start
 * test counts only events newer than its own start. Tests that swap Console.In, Console.Out, the
 * current directory or an app setting put them back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Qualara.Scheduler.Tests
{
	public class ConsoleTests
	{
		/// <summary>
		/// Looked up by name, so the tests reach its members only through Support.Call and
		/// Support.Type.
		/// </summary>
		private static readonly Type TestClass = Support.Type("dornenix.Test.TestClass");
		/// <summary>
		/// Thirty "n" lines, one for each prompt the console asks (1, 2 to 29, then 0), so every
		/// step is declined.
		/// </summary>
		private static readonly string Nothing = string.Concat(Enumerable.Repeat("n\n", 30));

		[Fact]
		public void ConsoleStart_AsksEveryPromptAndLogsTheStart()
		{
			// Set one second back to leave slack between this clock reading and the time the
			// program stores for its start event.
			var started = DateTime.Now.AddSeconds(-1);
			var output = Support.RunConsole(Support.CopyProgram(), Nothing);

			Assert.Contains("Version: ", output);
			var position = 0;
			// The sequence is 1, 2 to 29, then 0, which makes 30 prompts. Each search starts where
			// the previous one matched, so the prompts must appear in exactly this order. The
			// leading newline keeps "1." from matching inside "21.".
			foreach (var number in new[] { 1 }.Concat(Enumerable.Range(2, 28)).Concat(new[] { 0 }))
			{
				position = output.IndexOf($"\n{number}. Выполнить \"", position, StringComparison.Ordinal);
				Assert.True(position >= 0, $"Prompt {number} is missing or out of order:\n{output}");
			}
			// Exactly one start event since this test began, so a second logged start would also
			// fail the test.
			Assert.Equal(1L, Convert.ToInt64(Support.Sql(
				"SELECT COUNT(*) FROM APP_event_log WHERE message = @p0 AND timeEvent >= @p1", "Запуск службы в консольном режиме", started)));
		}

		[Fact]
		public void ConsoleMenu_SchemaUpdateReportsItsErrorAndFixOrnNarZakazLinksOrders()
		{
			foreach (var table in new[] { "TblNarZakaz", "TblNarZakazWell", "TblNarZakaz2Object", "TblSmbWell" })
				Support.Sql($"DELETE FROM {table}");
			Guid order1 = Guid.NewGuid(), order2 = Guid.NewGuid(), cluster1 = Guid.NewGuid(), cluster2 = Guid.NewGuid(), object1 = Guid.NewGuid(), object2 = Guid.NewGuid();
			Guid sheetPrefix = Guid.NewGuid(), sheetSimilar = Guid.NewGuid(), sheetOther = Guid.NewGuid();
			Guid wellPrefix = Guid.NewGuid(), wellSimilar = Guid.NewGuid(), wellOther = Guid.NewGuid(), wellOtherCompany = Guid.NewGuid();
			var company = new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661");
			var file = Encoding.UTF8.GetBytes("наряд-заказ");
			// Both orders carry identical file bytes, so they hash the same, and each has its own
			// cluster.
			foreach (var (order, cluster) in new[] { (order1, cluster1), (order2, cluster2) })
				Support.Sql("INSERT INTO TblNarZakaz (dbid, fileBytes, uidSmbCluster, timeCreation) VALUES (@p0, @p1, @p2, NOW())", order, file, cluster);
			// Each order already has a link of its own; two more linked orders have no file.
			var noFile = new[] { Guid.NewGuid(), Guid.NewGuid() };
			foreach (var order in noFile)
				Support.Sql("INSERT INTO TblNarZakaz (dbid, timeCreation) VALUES (@p0, NOW())", order);
			// One link per order, four rows in all; the two orders without a file link to objects
			// of their own.
			foreach (var (order, linked) in new[] { (order1, object1), (order2, object2), (noFile[0], Guid.NewGuid()), (noFile[1], Guid.NewGuid()) })
				Support.Sql("INSERT INTO TblNarZakaz2Object (dbid, uidNarZakaz, uidObject) VALUES (@p0, @p1, @p2)", Guid.NewGuid(), order, linked);
			// All three sheets belong to order1. The similar pair below differs in one of 16
			// characters and the other pair in one of 8, and only the first is expected to link.
			foreach (var (sheet, name) in new[] { (sheetPrefix, "Скв 101 бис"), (sheetSimilar, "Скважина 1234567"), (sheetOther, "Скв 2020") })
				Support.Sql("INSERT INTO TblNarZakazWell (dbid, uidNarZakaz, sheetName) VALUES (@p0, @p1, @p2)", sheet, order1, name);
			// All wells sit in cluster1, which is order1's cluster. The last well repeats the name
			// "Скв 101" under a random company and must stay unlinked.
			foreach (var (well, wellCompany, name) in new[] { (wellPrefix, company, "Скв 101"), (wellSimilar, company, "Скважина 1234568"), (wellOther, company, "Скв 2021"), (wellOtherCompany, Guid.NewGuid(), "Скв 101") })
				Support.Sql("INSERT INTO TblSmbWell (uidSmbWell, uidSmbCompany, uidSmbCluster, wellName) VALUES (@p0, @p1, @p2, @p3)", well, wellCompany, cluster1, name);

			// "y" to the schema update (1) and to FixOrnNarZakaz (25), "n" to the rest.
			var answers = Enumerable.Repeat("n", 30).ToArray();
			// The indexes follow the prompt order 1, 2 to 29, 0, so index 24 is prompt 25.
			answers[0] = answers[24] = "y";
			var output = Support.RunConsole(Support.CopyProgram(), string.Join("\n", answers) + "\n");

			// The schema update must fail inside step 1, and the run must still go on to prompt 2.
			var schemaError = output.IndexOf("ERROR dornenix.Program", StringComparison.Ordinal);
			Assert.True(schemaError > output.IndexOf("1. Выполнить", StringComparison.Ordinal) && schemaError < output.IndexOf("2. Выполнить", StringComparison.Ordinal), output);
			Assert.Contains("Microsoft.SqlServer.Dac", output);
			// Carriage returns are removed so that the check holds with either line ending.
			Assert.Contains("25. Выполнить \"Привязка отвязавшихся НЗ Восточное\" (Yes/No)\nDone: True", output.Replace("\r", ""));

			string Link(Guid well) => Support.Sql("SELECT uidNarZakazWell FROM TblSmbWell WHERE uidSmbWell = @p0", well)?.ToString();
			Assert.Equal(sheetPrefix.ToString(), Link(wellPrefix));
			Assert.Equal(sheetSimilar.ToString(), Link(wellSimilar));
			Assert.Null(Link(wellOther));
			Assert.Null(Link(wellOtherCompany));

			// Both orders carry the same file: one is kept, with all their links moved to it.
			var kept = Support.Sql("SELECT dbid FROM TblNarZakaz WHERE hashValue IS NOT NULL").ToString();
			Assert.Equal(1L, Convert.ToInt64(Support.Sql("SELECT COUNT(*) FROM TblNarZakaz WHERE hashValue IS NOT NULL")));
			// The kept order loses its cluster reference.
			Assert.Null(Support.Sql("SELECT uidSmbCluster FROM TblNarZakaz WHERE dbid = @p0", kept));
			// The stored hash is the lowercase hex MD5 of the file bytes, two characters per byte.
			Assert.Equal(string.Concat(MD5.Create().ComputeHash(file).Select(b => b.ToString("x2"))), Support.Sql("SELECT hashValue FROM TblNarZakaz WHERE dbid = @p0", kept));
			// The kept order ends with four links: both clusters and both objects that were linked
			// before.
			Assert.Equal(4L, Convert.ToInt64(Support.Sql("SELECT COUNT(*) FROM TblNarZakaz2Object WHERE uidNarZakaz = @p0 AND uidObject IN (@p1, @p2, @p3, @p4)", kept, cluster1, cluster2, object1, object2)));
			// Orders without a file have no hash and are no duplicates of each other.
			foreach (var order in noFile)
				Assert.Equal(1L, Convert.ToInt64(Support.Sql("SELECT COUNT(*) FROM TblNarZakaz2Object WHERE uidNarZakaz = @p0", order)));
			// Six links in total, four on the kept order and one on each order without a file, so
			// the merge moves links rather than copying them.
			Assert.Equal(6L, Convert.ToInt64(Support.Sql("SELECT COUNT(*) FROM TblNarZakaz2Object")));
		}

		[Fact]
		public void DeleteOldData_DeletesDuplicateContractsAndSetItemsWithinASet()
		{
			foreach (var table in new[] { "QUALARA_doc_contract", "QUALARA_doc_object", "TblSapCalculationSetItems" })
				Support.Sql($"DELETE FROM {table}");
			// Two contracts with identical Lotus and external IDs; only one must survive.
			foreach (var contract in new[] { Guid.NewGuid(), Guid.NewGuid() })
				Support.Sql("INSERT INTO QUALARA_doc_contract (dbid, lotusDocumentID, externalID) VALUES (@p0, 'L-1', 'K-1')", contract);
			Guid set1 = Guid.NewGuid(), set2 = Guid.NewGuid();
			// Set1 gets two identical items and set2 one. The same item in a different set is not
			// a duplicate, so set2 keeps its row.
			foreach (var set in new[] { set1, set1, set2 })
				Support.Sql("INSERT INTO TblSapCalculationSetItems (dbid, uidSet, CostItem, CostCategoryItem, EkubrdService) VALUES (@p0, @p1, 'Статья', 'Категория', 'Услуга')", Guid.NewGuid(), set);

			Support.Call(TestClass, "DeleteOldData");

			Assert.Equal(1L, Convert.ToInt64(Support.Sql("SELECT COUNT(*) FROM QUALARA_doc_contract")));
			Assert.Equal(1L, Convert.ToInt64(Support.Sql("SELECT COUNT(*) FROM TblSapCalculationSetItems WHERE uidSet = @p0", set1)));
			Assert.Equal(1L, Convert.ToInt64(Support.Sql("SELECT COUNT(*) FROM TblSapCalculationSetItems WHERE uidSet = @p0", set2)));
		}

		[Theory]
		[InlineData("float", false, "double")]
		[InlineData("numeric", true, "decimal?")]
		public void GetDotNetType_MapsSqlNumbersWithoutLoss(string sqlType, bool isNullable, string expected)
		{
			// A float maps to double and a nullable numeric to decimal?, so no precision is lost.
			Assert.Equal(expected, Support.Call(TestClass, "GetDotNetType", sqlType, isNullable));
		}

		[Theory]
		[InlineData("y\n", true)]
		[InlineData("Yes\n", true)]
		[InlineData("yEs\n", true)]
		[InlineData("no\n", false)]
		[InlineData("\n", false)]
		[InlineData("", false)]
		public void PromptUserYesNo_TakesAnAnswerStartingWithY(string input, bool expected)
		{
			// The real console streams are saved here so that the finally block can restore them
			// for the other tests.
			var input0 = Console.In;
			var output0 = Console.Out;
			try
			{
				Console.SetIn(new StringReader(input));
				Console.SetOut(new StringWriter());
				// Any answer that starts with y in any case counts as yes. An empty line, "no" or
				// end of input gives false.
				Assert.Equal(expected, Support.Call(TestClass, "PromptUserYesNo", 5, "x"));
			}
			finally
			{
				Console.SetIn(input0);
				Console.SetOut(output0);
			}
		}

		[Theory]
		[InlineData(true, "-i")]
		[InlineData(true, "-U")]
		[InlineData(false, "-i", "extra")]
		[InlineData(false)]
		public void CheckInstallUninstall_RunsTheInstallerForOneArgumentOnly(bool expected, params string[] args)
		{
			// This test assembly holds no installer, so nothing is registered.
			var check = Support.Type("dornenix.WinService.PvWinService").GetMethod("CheckInstallUninstall", new[] { typeof(System.Reflection.Assembly), typeof(string[]) });
			// The installer runs only for exactly one argument, "-i" or "-U"; an extra argument or
			// none gives false.
			Assert.Equal(expected, check.Invoke(null, new object[] { typeof(ConsoleTests).Assembly, args }));
		}

		[Fact]
		public void LoadSapData2_RunsOnlyForDevelopersAndLoadsEachBatch()
		{
			var dir = Support.NewFolder();
			Directory.CreateDirectory(Path.Combine(dir, @"c:\temp\ceres\sap\insert"));
			// T-SQL that MariaDB also runs: statements of a batch end with ';'.
			File.WriteAllText(Path.Combine(dir, @"c:\temp\ceres\sap\insert", "sap.sql"), string.Join("\n",
				"USE [QUALARA]",
				"GO",
				"INSERT [QUALARA].[QUALARA_SapTransaction] ([WorkBreakdownStructure], [Ammount]) VALUES (N'A', 1);",
				"INSERT [QUALARA].[QUALARA_SapTransaction] ([WorkBreakdownStructure], [Ammount]) VALUES (N'B', 2);",
				"GO",
				"INSERT [QUALARA].[QUALARA_SapTransaction] ([WorkBreakdownStructure], [Ammount], [timeEditing]) VALUES (N'C', 3, CAST(N'2020-01-01T00:00:00.000' AS DateTime))",
				"GO",
				"INSERT [QUALARA].[QUALARA_doc_contract] ([dbid], [externalID]) VALUES (N'" + Guid.NewGuid() + "', N'K-1')",
				"GO"));
			Support.Sql("DELETE FROM QUALARA_doc_contract");
			Support.Sql("DELETE FROM QUALARA_SapTransaction");
			// This row must be kept by the first call and gone after the second.
			Support.Sql("INSERT INTO QUALARA_SapTransaction (WorkBreakdownStructure, Ammount) VALUES ('OLD', 0)");

			var currentDirectory = Environment.CurrentDirectory;
			var output0 = Console.Out;
			var output = new StringWriter();
			try
			{
				Environment.CurrentDirectory = dir;
				Console.SetOut(output);
				// The current user is not in the list yet, so the call must change nothing.
				Support.Setting("Developers", "somebody.else");
				Support.Call(TestClass, "LoadSapData2");
				Assert.Equal("OLD", Support.Sql("SELECT GROUP_CONCAT(WorkBreakdownStructure) FROM QUALARA_SapTransaction"));

				// With the current account name added to Developers, the second call is expected
				// to do the load.
				Support.Setting("Developers", "somebody.else;" + Environment.UserName);
				Support.Call(TestClass, "LoadSapData2");
			}
			finally
			{
				// The setting is cleared so that no later test runs as a developer.
				Support.Setting("Developers", null);
				Environment.CurrentDirectory = currentDirectory;
				Console.SetOut(output0);
			}

			// Totals run across the batches: 2 for A and B, 2 again because the batch with C adds
			// nothing, then 3 after the contract. Only lines starting with "Inserted: " are
			// compared, split on either line ending.
			Assert.Equal(new[] { "Inserted: 2. Total: 2.", "Inserted: 0. Total: 2.", "Inserted: 1. Total: 3." },
				output.ToString().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Where(f => f.StartsWith("Inserted: ")));
			// OLD is gone and C was never stored, so only A and B remain.
			Assert.Equal("A,B", Support.Sql("SELECT GROUP_CONCAT(WorkBreakdownStructure ORDER BY WorkBreakdownStructure) FROM QUALARA_SapTransaction"));
			Assert.Equal("K-1", Support.Sql("SELECT externalID FROM QUALARA_doc_contract"));
		}
	}
}
