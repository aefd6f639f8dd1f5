/*
 * Tests the scheduler's trigger logic through reflection on Program. One test runs the whole
 * service with a requested OIS action and an NSI time twelve seconds ahead. Another builds
 * triggers from settings, and two run WorkerProc against a single trigger. RunWorker swaps
 * Program.AllTriggerActions for a one-trigger array, publishes its thread in
 * PvWinService.WorkerThread, lets it poll for seven seconds, then clears WorkerThread and joins.
 * It returns the trigger and how often its action ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace Qualara.Scheduler.Tests
{
	public class ServiceTests
	{
		private static readonly Type Program = Support.Type("dornenix.Program");
		private static readonly Guid SvcId = new Guid("7C0E6A52-3F4B-4D1E-9A8C-2B5D6E7F8A91");

		[Fact]
		public void ServiceMode_RunsAScheduledAndARequestedActionOnce()
		{
			Support.Sql("DELETE FROM APP_settings");
			// This requested OIS action must run once (LoadNewOisWells) and have its row deleted.
			Support.Sql("INSERT INTO APP_settings (dbid, uidApp, `key`, contents, userName) VALUES (@p0, @p1, 'OIS', '1', 'tests')", Guid.NewGuid(), SvcId);
			var dir = Support.CopyProgram(new Dictionary<string, string>
			{
				["TriggerAt"] = DateTime.Now.AddHours(12).ToString("HH:mm"),
				["NSI"] = DateTime.Now.AddSeconds(12).ToString("HH:mm:ss")
			});
			var service = Support.StartService(dir);
			try
			{
				Assert.True(Support.WaitFor(() => Support.Log(dir).Contains("Заглушка: LoadNewNsiItems"), 40), Support.Log(dir));
				// Extra time after the first NSI run, long enough to show that it does not repeat.
				Thread.Sleep(12000);
			}
			finally
			{
				Support.Stop(service);
			}
			var log = Support.Log(dir);
			Assert.Equal(1, Support.Count(log, "Tringger NSI at"));
			Assert.Equal(1, Support.Count(log, "Заглушка: LoadNewNsiItems"));
			Assert.Equal(1, Support.Count(log, "Заглушка: LoadNewOisWells"));
			// No SMB time is configured, so that trigger must never fire.
			Assert.Equal(0, Support.Count(log, "Tringger SMB at"));
			Assert.Null(Support.Sql("SELECT contents FROM APP_settings WHERE `key` = 'OIS'"));
		}

		[Fact]
		public void CreateTriggerFromConfig_GroupsEqualTimesAndMovesPastTimesToTomorrow()
		{
			// At 09:30 the times "10:00;10:00;09:00" give one 10:00 trigger today and a 09:00
			// trigger moved to tomorrow, both for A and C. B has its own "11:00" setting and gets
			// a separate trigger.
			var now = DateTime.Today.AddHours(9.5);
			Support.Setting("TriggerAt", "10:00;10:00;09:00");
			Support.Setting("B", "11:00");
			try
			{
				Func<object, bool> action = o => true;
				var actions = new Dictionary<string, Func<object, bool>> { ["A"] = action, ["B"] = action, ["C"] = action };
				var triggers = ((Array)Support.Call(Program, "CreateTriggerFromConfig", "TriggerAt", now, actions)).Cast<object>()
					.ToDictionary(t => (DateTime)Get(t, "Date"), t => string.Join(",", ((IReadOnlyDictionary<string, Func<object, bool>>)Get(t, "Actions")).Keys.OrderBy(k => k)));

				Assert.Equal(new Dictionary<DateTime, string>
				{
					[DateTime.Today.AddHours(10)] = "A,C",
					[DateTime.Today.AddDays(1).AddHours(9)] = "A,C",
					[DateTime.Today.AddHours(11)] = "B"
				}, triggers);
			}
			finally
			{
				Support.Setting("TriggerAt", null);
				Support.Setting("B", null);
			}
		}

		[Theory]
		[InlineData("maybe")]
		[InlineData("false")]
		public void WorkerProc_PausesWhileQualaraStatIsNotTrue(string qualaraStat)
		{
			// The trigger is one second overdue. While QualaraStat is not "true", it must neither
			// run nor move.
			var date = DateTime.Now.AddSeconds(-1);
			var (trigger, runs) = RunWorker(date, qualaraStat);
			Assert.Equal(0, runs);
			Assert.Equal(date, Get(trigger, "Date"));
		}

		[Fact]
		public void WorkerProc_MovesAMissedTriggerToTheNextDay()
		{
			// The trigger is two days and two minutes overdue. Adding three days gives the first
			// time-of-day occurrence after now, and it must move there without running.
			var date = DateTime.Now.AddDays(-2).AddMinutes(-2);
			var (trigger, runs) = RunWorker(date, "true");
			Assert.Equal(0, runs);
			Assert.Equal(date.AddDays(3), Get(trigger, "Date"));
		}

		/// <summary>Runs WorkerProc for one poll with one trigger at the given date; gives the trigger and how often its action ran.</summary>
		private static (object Trigger, int Runs) RunWorker(DateTime date, string qualaraStat)
		{
			var runs = 0;
			var trigger = Activator.CreateInstance(Program.GetNestedType("TriggerInfo", System.Reflection.BindingFlags.NonPublic), true);
			Set(trigger, "Date", date);
			// Counts runs; returns true.
			Set(trigger, "Actions", new Dictionary<string, Func<object, bool>> { ["X"] = o => ++runs > 0 });
			var triggers = Array.CreateInstance(trigger.GetType(), 1);
			triggers.SetValue(trigger, 0);
			Program.GetProperty("AllTriggerActions", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, triggers);
			var workerThread = Support.Type("dornenix.WinService.PvWinService").GetField("WorkerThread");
			Support.Sql("DELETE FROM APP_settings");
			Support.Setting("QualaraStat", qualaraStat);
			Thread thread = null;
			try
			{
				thread = new Thread(() => Support.Call(Program, "WorkerProc")) { IsBackground = true };
				workerThread.SetValue(null, thread);
				thread.Start();
				// Seven seconds for WorkerProc to poll.
				Thread.Sleep(7000);
			}
			finally
			{
				// WorkerThread is cleared before the join, and the join waits at most ten seconds.
				workerThread.SetValue(null, null);
				thread?.Join(10000);
				Support.Setting("QualaraStat", "true");
			}
			return (trigger, runs);
		}

		private static object Get(object target, string property) => target.GetType().GetProperty(property).GetValue(target);

		private static void Set(object target, string property, object value) => target.GetType().GetProperty(property).SetValue(target, value);
	}
}
