/*
 * Runs end-to-end and reflection tests of the scheduler's dashboard mailing. The mailing test
 * seeds users, profiles and a subscription file, then starts a stub report API and the service,
 * and reads the mail files it writes. The other tests call Program.IsCorrectDay and
 * DashboardService.SendReportToUser/SendReportToRole directly through Support. Users and
 * Support.Setting change shared database rows and settings, so each test resets what it touched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using NLog;
using NLog.Targets;
using qualara.model.Api;
using Xunit;

namespace Qualara.Scheduler.Tests
{
	public class DashboardTests
	{
		private static readonly Type Program = Support.Type("dornenix.Program");
		/// <summary>
		/// Written as uidApp into every request row these tests insert into APP_settings.
		/// </summary>
		private static readonly Guid SvcId = new Guid("7C0E6A52-3F4B-4D1E-9A8C-2B5D6E7F8A91");
		/// <summary>
		/// Company value of profile 5; profile 6 always has NULL, so only profile 5 carries a
		/// company.
		/// </summary>
		private const string Company = "994cfe78-6da9-4c8c-b64d-e5bd615c1f30";

		/// <summary>
		/// Clears the three user tables, then runs the given inserts in order on one connection, so
		/// a test sees only the users it seeds.
		/// </summary>
		private static void Users(params string[] inserts)
		{
			using (var connection = Support.Connect("Udpsys"))
				foreach (var sql in new[] { "DELETE FROM udp_Users", "DELETE FROM udp_Profiles", "DELETE FROM udp_UserProfiles" }.Concat(inserts))
					new MySqlConnector.MySqlCommand(sql, connection).ExecuteNonQuery();
		}

		/// <summary>
		/// Upserts the 'Dashboards' request with a fresh dbid; on a key clash it only resets
		/// contents to '1', so calling it twice re-arms the same request.
		/// </summary>
		private static void RequestDashboards() =>
			Support.Sql("INSERT INTO APP_settings (dbid, uidApp, `key`, contents, userName) VALUES (@p0, @p1, 'Dashboards', '1', 'tests') ON DUPLICATE KEY UPDATE contents = '1'", Guid.NewGuid(), SvcId);

		[Fact]
		public void Dashboards_MailsEachSubscriberTheBuiltReportOnceADay()
		{
			// User 1 is in profiles 5 and 6 and user 2 only in 5, so the role-5 subscription
			// reaches both users and the user-1 subscription reaches user 1 alone: two mails.
			Users("INSERT INTO udp_Users VALUES (1, 'ivanov', 'ivanov@example.org'), (2, 'petrov', 'petrov@example.org')",
				$"INSERT INTO udp_Profiles VALUES (5, '{Company}'), (6, NULL)",
				"INSERT INTO udp_UserProfiles VALUES (1, 5), (2, 5), (1, 6)");
			Support.Sql("DELETE FROM APP_settings");
			RequestDashboards();
			// Both subscriptions take the current UTC minute as their time, so they are due when
			// the request is handled.
			var hour = DateTime.UtcNow.ToString("HH:mm");
			var subscriptions = Path.Combine(Support.NewFolder(), "subscriptions.json");
			File.WriteAllText(subscriptions, $"[{{\"UserId\":1,\"Report\":\"KpiReport\",\"Frequency\":\"EveryDay\",\"Time\":\"{hour}\"}}," +
				$"{{\"RoleId\":5,\"Report\":\"RatingReport\",\"Frequency\":\"EveryDay\",\"Time\":\"{hour}\"}}]");
			// Picks a port from 5090 to 5189 for the stub report API.
			var port = 5090 + new Random().Next(100);
			var mail = Support.NewFolder();
			// TriggerAt is set twelve hours ahead so the scheduled trigger cannot fire here; only
			// the requested mailing runs.
			var dir = Support.CopyProgram(new Dictionary<string, string>
			{
				["TriggerAt"] = DateTime.Now.AddHours(12).ToString("HH:mm"),
				["QualaraReportApi"] = $"http://localhost:{port}/"
			}, mail);
			var api = Support.Start("mono", $"\"{Path.Combine(Support.Root, "stubs", "ReportApi", "bin", "Release", "net48", "ReportApi.exe")}\" {port} \"{subscriptions}\"", dir, false);
			var service = Support.StartService(dir);
			try
			{
				// On timeout the program log becomes the failure message.
				Assert.True(Support.WaitFor(() => Directory.GetFiles(mail).Length == 2, 60), Support.Log(dir));
				Assert.NotNull(Support.Sql("SELECT contents FROM APP_settings WHERE `key` = 'LastDashboardMailingDate'"));
				// A second request on the same day must be consumed (its row deleted) without
				// mailing again; the ten-second wait gives a repeat mailing time to show up.
				RequestDashboards();
				Assert.True(Support.WaitFor(() => Support.Sql("SELECT contents FROM APP_settings WHERE `key` = 'Dashboards'") == null, 20));
				Thread.Sleep(10000);
				Assert.Equal(2, Directory.GetFiles(mail).Length);
			}
			finally
			{
				// Stopped in finally so neither process outlives a failed assertion.
				Support.Stop(service);
				Support.Stop(api);
			}

			// Mails are keyed by their To header; ToDictionary throws if two mails share
			// recipients, so duplicate mailings also fail the test.
			var mails = Directory.GetFiles(mail).Select(File.ReadAllText).ToDictionary(m => Regex.Match(m, "^To: (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim());
			Assert.Equal(new[] { "ivanov@example.org", "ivanov@example.org, petrov@example.org" }, mails.Keys.OrderBy(k => k));
			AssertMail(mails["ivanov@example.org"], "КПЭ по Бурению и ЗБС", "53d31f93-b26d-48e1-ae52-7ca179d67e48");
			AssertMail(mails["ivanov@example.org, petrov@example.org"], "Рейтинг ДО по бурению", "91e44618-3301-42a3-96a1-43c45d578344");
		}

		/// <summary>The subject, the template body with the subject in it, and the built report attached.</summary>
		private static void AssertMail(string mail, string subject, string reportId)
		{
			// Captures the text of a Q-encoded UTF-8 subject header.
			var encodedSubject = Regex.Match(mail, @"^Subject: =\?utf-8\?Q\?(.*)\?=", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value;
			// Decodes Q-encoding: =XX becomes that byte, '_' a space, any other character its own
			// byte; for example "=41_b" gives 'A', ' ', 'b'.
			var bytes = Regex.Matches(encodedSubject, "=([0-9A-F]{2})|(.)").Cast<Match>()
				.Select(m => m.Groups[1].Success ? Convert.ToByte(m.Groups[1].Value, 16) : (byte)(m.Groups[2].Value == "_" ? ' ' : m.Groups[2].Value[0]));
			Assert.Equal(subject, Encoding.UTF8.GetString(bytes.ToArray()));
			// Splits the message at MIME boundary lines, which start with "--".
			var parts = Regex.Split(mail, "^--.*$", RegexOptions.Multiline);
			// Takes the part's body after its first blank line and base64-decodes it as UTF-8; it
			// searches for "\n\n", so callers strip '\r' first.
			string Decoded(string part) => Encoding.UTF8.GetString(Convert.FromBase64String(part.Substring(part.IndexOf("\n\n", StringComparison.Ordinal)).Trim()));
			var body = parts.Single(p => p.Contains("text/html"));
			Assert.Contains($"«{subject}»", Decoded(body.Replace("\r", "")));
			// The attachment is found by its file name, the report id plus ".txt".
			var attachment = parts.Single(p => p.Contains($"filename={reportId}.txt"));
			Assert.Contains($"Отчёт: {reportId}", Decoded(attachment.Replace("\r", "")));
		}

		/// <summary>
		/// 2026-12-14 is a Monday and 2026-12-18 a Friday, so weekly day "1" and "friday" match
		/// them. A monthly day of 31 matches April 30, the last day of that month.
		/// </summary>
		[Theory]
		[InlineData(DashboardFrequencyType.EveryWeek, "1", "2026-12-14", true)]
		[InlineData(DashboardFrequencyType.EveryWeek, "friday", "2026-12-18", true)]
		[InlineData(DashboardFrequencyType.EveryWeek, "1", "2026-12-15", false)]
		[InlineData(DashboardFrequencyType.EveryMonth, "14", "2026-12-14", true)]
		[InlineData(DashboardFrequencyType.EveryMonth, "31", "2026-04-30", true)]
		[InlineData(DashboardFrequencyType.EveryMonth, "14", "2026-12-15", false)]
		public void IsCorrectDay_FitsTheConfiguredDay(DashboardFrequencyType frequency, string day, string date, bool expected)
		{
			// The configured day is read from dayOfWeek or dayOfMonth, depending on the frequency.
			var key = frequency == DashboardFrequencyType.EveryWeek ? "dayOfWeek" : "dayOfMonth";
			Support.Setting(key, day);
			try
			{
				Assert.Equal(expected, Support.Call(Program, "IsCorrectDay", new ActualDashboardMailingItem { Frequency = frequency }, DateTime.Parse(date)));
			}
			finally
			{
				// Puts the setting back to "1" for later tests.
				Support.Setting(key, "1");
			}
		}

		[Fact]
		public void IsCorrectDay_ThrowsOnAnUnknownFrequency()
		{
			// An item with no Frequency set matches neither case and must throw.
			Assert.Throws<ArgumentOutOfRangeException>(() => Support.Call(Program, "IsCorrectDay", new ActualDashboardMailingItem(), DateTime.Today));
		}

		/// <summary>
		/// User 99 is missing; user 1 has only profile 6, whose company is NULL; role 6 has a user
		/// but no company; role 7 has no users. None of these may queue a report row.
		/// </summary>
		[Theory]
		[InlineData("SendReportToUser", 99, "Пользователь с ID=99 не был найден")]
		[InlineData("SendReportToUser", 1, "ДО для пользователя с ID=1 не были найдены")]
		[InlineData("SendReportToRole", 6, "ДО для роли с ID=6 не были найдены")]
		[InlineData("SendReportToRole", 7, "Пользователи с ролью с ID=7 не были найден")]
		public void SendReport_WithoutUserOrCompaniesQueuesNothingAndSaysWhy(string method, int id, string message)
		{
			Users("INSERT INTO udp_Users VALUES (1, 'ivanov', 'ivanov@example.org')",
				"INSERT INTO udp_Profiles VALUES (6, NULL), (7, NULL)",
				"INSERT INTO udp_UserProfiles VALUES (1, 6)");
			Support.Sql("DELETE FROM QUALARA_report");
			// Sends Info and higher messages to memory so the logged reason can be checked.
			var target = new MemoryTarget { Layout = "${message}" };
			NLog.Config.SimpleConfigurator.ConfigureForTargetLogging(target, LogLevel.Info);

			Send(method, id, Guid.NewGuid());

			Assert.Contains(message, target.Logs);
			Assert.Equal(0L, Convert.ToInt64(Support.Sql("SELECT COUNT(*) FROM QUALARA_report")));
		}

		[Fact]
		public void SendReport_FailsWhenTheReportIsNotBuiltInTime()
		{
			Users("INSERT INTO udp_Users VALUES (1, 'ivanov', 'ivanov@example.org')",
				$"INSERT INTO udp_Profiles VALUES (5, '{Company}')",
				"INSERT INTO udp_UserProfiles VALUES (1, 5)");
			Support.Sql("DELETE FROM QUALARA_report");
			// A three-second build timeout keeps the wait short.
			Support.Setting("DashboardReportTimeout", "00:00:03");
			try
			{
				// No report builder builds this report type, so the report is never finished.
				var send = (System.Threading.Tasks.Task)Send("SendReportToUser", 1, Guid.NewGuid());
				// Wait wraps the task's fault in an AggregateException; 30 seconds bounds the test
				// if no timeout ever comes.
				var error = Assert.Throws<AggregateException>(() => send.Wait(30000));
				Assert.IsType<TimeoutException>(error.InnerException);
			}
			finally
			{
				Support.Setting("DashboardReportTimeout", null);
			}
			// The report was queued once and left unfinished.
			Assert.Equal(1L, Convert.ToInt64(Support.Sql("SELECT COUNT(*) FROM QUALARA_report WHERE timeCreationEnd IS NULL")));
		}

		/// <summary>Calls DashboardService.SendReportToUser or SendReportToRole; gives what it returns.</summary>
		private static object Send(string method, int id, Guid reportType)
		{
			var serviceType = Support.Type("Qualara.Scheduler.Services.DashboardService");
			// Builds the service through its non-public constructor that takes a logger, then
			// passes the id as int? with the report type and a fixed subject.
			var service = Activator.CreateInstance(serviceType, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { LogManager.GetLogger("test") }, null);
			return serviceType.GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
				.Invoke(service, new object[] { (int?)id, reportType, "subject" });
		}
	}
}
