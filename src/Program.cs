/*
 * Hosts a scheduler that runs named integration and mailing actions at times of day set in
 * appSettings, either as a Windows service or from the console. Main reads flags, can deploy the
 * database schema when run interactively, builds the trigger table and hands WorkerProc to the
 * service runner. WorkerProc polls every five seconds, runs every action of each due trigger and
 * moves that trigger's date forward in place in the shared AllTriggerActions array. When nothing
 * fires, it looks in APP_settings for manual run requests instead. The mailing actions store a
 * last-run date in APP_settings, as an OLE Automation number, so they send at most once a day.
 */
using CodeJam;
using CodeJam.Dates;
using CodeJam.Strings;
using qualara.Api;
using Qualara.Db;
using Qualara.Db.Integration.Smb;
using qualara.Helpers;
using qualara.model.Api;
using qualara.model.Db;
using qualara.model.Reports;
using qualara.Reports;
using qualara.reports;
using Qualara.Scheduler;
using Qualara.Scheduler.Services;
using DrillProject.Common.Helper;
using LinqToDB;
using LinqToDB.Common;
using Microsoft.SqlServer.Dac;
using NLog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace dornenix {
	partial class Program {
		private static readonly NLog.ILogger Log = NLog.LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Each key names an action and is also the appSettings key for that action's own time list
		/// (FillTriggers) and the APP_settings key used to ask for a manual run
		/// (RunManuallyIfNeeded). Each function receives the scheduler's argument and returns a
		/// bool.
		/// </summary>
		private static readonly IReadOnlyDictionary<string, Func<object, bool>> DefaultTriggerActions = new Dictionary<string, Func<object, bool>>
		{
			["NSI"] = QualaraIntegrationHelper.LoadNewNsiItems,
			["OIS"] = DorneNixHelper.LoadNewOisWells,
			["1"] = o => { var arg = 0; return QualaraIntegrationHelper.MatchSapWells(o, ref arg); },
			["2"] = QualaraIntegrationHelper.MatchOisAndSmbWells,
			["3"] = QualaraIntegrationHelper.MatchSapAndSmbCompanies,
			["4"] = QualaraIntegrationHelper.UpdateContractParents,
			["SMB"] = o =>
					{
						// The timeout is handed on as the raw appSettings string, which is null
						// when the key is absent.
						var smbIntegrationTimeOut = ConfigurationManager.AppSettings["SmbIntegrationTimeOut"];
						return DorneNixHelper.Load(o, smbIntegrationTimeOut);
					},
			["Dashboards"] = DashboardMail,
			["ERA"] = o =>
				{
					// These settings are read each time the action runs, not when the trigger
					// table is built.
					var updateDay = ConfigurationManager.AppSettings["UpdateDay"];
					var apiUrl = ConfigurationManager.AppSettings["ApiUrlEra"];
					var user = ConfigurationManager.AppSettings["User"];
					var pas = ConfigurationManager.AppSettings["Password"];
					var integrationConfig = new EraIntegrationConfig
						{
							Days = updateDay,
							Url = apiUrl,
							Password = pas,
							User = user
						};
					return DorneNixHelper.LoadNewEraInfo(o, integrationConfig);
				}
		};

		static void Main(string[] args) {
			Version ver = typeof(Program).Assembly.GetName().Version;
			Console.WriteLine(string.Format("Version: {0}", ver));
			Log.Info(string.Format("Version: {0}", ver));
			WinService.InternalInstaller.ServiceName = "Ceres server service (Qualara.Scheduler)";
			QualaraDataHelper.CheckInitialState();
			// Trigger times are worked out once, relative to the moment of startup; later changes
			// to the time lists are not picked up.
			AllTriggerActions = InitTriggerActions();
			try
			{
				bool b;
				// A missing or unparsable value gives false: "True" enables the flag, while "yes"
				// or an empty value leaves it off.
				QualaraIntegrationHelper.DisableLoadNsiField = bool.TryParse(ConfigurationManager.AppSettings["DisableLoadNsiField"], out b) && b;
				QualaraIntegrationHelper.DisableLoadNsiOilField = bool.TryParse(ConfigurationManager.AppSettings["DisableLoadNsiOilField"], out b) && b;
				QualaraIntegrationHelper.LoggingLoadNsi = bool.TryParse(ConfigurationManager.AppSettings["LoggingLoadNsi"], out b) && b;
			}
			catch
			{
				QualaraIntegrationHelper.DisableLoadNsiField = false;
				QualaraIntegrationHelper.DisableLoadNsiOilField = false;
				QualaraIntegrationHelper.LoggingLoadNsi = false;
			}
			// This is a process-wide LinqToDB setting, so it affects every query run after this
			// line.
			LinqToDB.Common.Configuration.Linq.GuardGrouping = false;
			if(WinService.PvWinService.UserInteractive)
			{
				QualaraDataHelper.LogEvent(DorneNixHelper.Identity, CeresModule.SvcId, CeresModule.SvcName, "Запуск службы в консольном режиме");
				QualaraDataHelper.FlushDbLog();
				WinService.PvWinService.CheckInstallUninstall(args);

				// Declining skips only the schema deployment; TestAll still runs afterwards.
				if(Test.TestClass.PromptUserYesNo(1, "Обновить схему БД \"Церера\""))
				{
					try
					{
						var builder = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["DraledexDatabaseServer"].ConnectionString);
						var fn = ConfigurationManager.AppSettings["QualaraDacPacName"] ?? "qualara.dacpac";
						try
						{
							DacpacHelper.Deploy(
								builder.ConnectionString,
								builder.InitialCatalog,
								fn,
								f => Console.WriteLine(f.Message),
								f => Console.WriteLine(f.Message.Message),
								false,
								true);
						}
						catch
						{
							// The second attempt looks for the file in the base directory, then
							// the current directory, then the assembly's folder. If none of these
							// exists, the last path is used anyway, and the exception from that
							// second Deploy is logged by the outer catch.
							var appPath0 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fn);
							if (!File.Exists(appPath0))
							{
								appPath0 = Path.Combine(Directory.GetCurrentDirectory(), fn);
							}
							if (!File.Exists(appPath0))
							{
								appPath0 = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fn);
							}
							DacpacHelper.Deploy(
								builder.ConnectionString,
								builder.InitialCatalog,
								appPath0,
								f => Console.WriteLine(f.Message),
								f => Console.WriteLine(f.Message.Message),
								false,
								true);
							Console.WriteLine(appPath0);
						}

						Console.WriteLine("Press any key to continue");
						// Waits for a key so the deployment output can be read before the run
						// continues.
						Console.ReadKey();
					}
					catch(Exception ex)
					{
						QualaraHelper.WriteException(Log, ex, ex.ToString());
					}
				}
				Test.TestClass.TestAll();
			}

			// As a service the worker always starts; from the console it starts only if the user
			// confirms.
			if(!WinService.PvWinService.UserInteractive || Test.TestClass.PromptUserYesNo(0, "Начать работу в режиме службы"))
			{
				WinService.PvWinService.Run(args, WorkerProc);
				if(WinService.PvWinService.UserInteractive)
				{
					// Keeps the main thread alive for good in console mode, so the process has to
					// be ended from outside.
					while(true)
					{
						Thread.Sleep(1000);
					}
				}
			}
		}

		/// <summary>
		/// One scheduled moment together with every action due at it; Date is moved forward in
		/// place after each firing or missed window.
		/// </summary>
		private class TriggerInfo
		{
			public DateTime Date { get; set; }
			public IReadOnlyDictionary<string, Func<object, bool>> Actions { get; set; }
			public object Arg { get; set; }
		}

		/// <summary>
		/// Set once in Main and read by WorkerProc, which changes the Date of its entries.
		/// </summary>
		private static TriggerInfo[] AllTriggerActions { get; set; }

		private static TriggerInfo[] InitTriggerActions()
		{
			var triggers = new List<TriggerInfo>();
			var now = DateTime.Now;
			triggers.AddRange(CreateTriggerFromConfig("TriggerAt",
				now,
				DefaultTriggerActions));
			return triggers.ToArray();
		}

		private static TriggerInfo[] CreateTriggerFromConfig(string defaultConfigKey,
			DateTime now,
			IReadOnlyDictionary<string, Func<object, bool>> actions)
		{
			// Triggers are grouped by exact DateTime. For example, if NSI has its own key "03:00"
			// and OIS falls back to TriggerAt "03:00;15:00", then tomorrow's 03:00 holds both
			// actions and today's 15:00 holds only OIS.
			var triggerDic = new Dictionary<DateTime, Dictionary<string, Func<object, bool>>>();
			foreach(var pair in actions)
			{
				FillTriggers(defaultConfigKey, now, pair, triggerDic);
			}
			return triggerDic.Select(f => new TriggerInfo { Date = f.Key, Actions = f.Value }).ToArray();
		}

		private static void FillTriggers(string defaultConfigKey,
			DateTime now,
			KeyValuePair<string, Func<object, bool>> actions,
			Dictionary<DateTime, Dictionary<string, Func<object, bool>>> triggers)
		{
			// An action's own key takes precedence over the default key. If both are missing, the
			// action is logged and never scheduled, though it can still be run by manual request.
			var timeParts = ConfigurationManager.AppSettings.Get(actions.Key) ?? ConfigurationManager.AppSettings.Get(defaultConfigKey);
			if(timeParts == null)
			{
				QualaraHelper.WriteEntry(Log, $"Конфигурация с именем {defaultConfigKey} не задана.");
				return;
			}
			// Entries that do not parse are silently dropped, and a time with no date becomes that
			// time today. With "06:00;bad;23:30" at 12:00, the result is tomorrow's 06:00 (already
			// past today, so one day is added) and today's 23:30.
			foreach(var time in timeParts.Split(';')
									.Where(t => DateTime.TryParse(t, out _))
									.Select(DateTime.Parse)
									.Select(t => t < now ? t.AddDays(1) : t))
			{
				if(triggers.ContainsKey(time))
				{
					// A time that appears twice in one key's list collapses into one entry.
					triggers[time][actions.Key] = actions.Value;
				}
				else
				{
					triggers.Add(time, new Dictionary<string, Func<object, bool>> { [actions.Key] = actions.Value });
				}
			}
		}

		/// <summary>
		/// Loops until the service runner clears WorkerThread, sleeping five seconds at the start
		/// of each pass.
		/// </summary>
		static async void WorkerProc()
		{
			// The report runner's hooks are set before its timer starts.
			BuildReportRunner.GetAllowedReportsFn = QualaraReportHelper.GetAllowedBuilders;
			BuildReportRunner.CreateQualaraReportFn = QualaraReportHelper.CreateQualaraReport;
			BuildReportRunner.RunCheckNewReportTimer();
			QualaraIntegrationHelper.RunCheckNewDataTimer();

			// The local holds the same array object as AllTriggerActions, so date changes made
			// here show up there too.
			var triggers = AllTriggerActions;
			// Passed to every scheduled action: null until the first trigger has fired, and after
			// that the time the most recent trigger's actions finished.
			DateTime? prevTrigger = null;
			while(WinService.PvWinService.WorkerThread != null)
			{
				Thread.Sleep(5000);
				var configTest = ConfigurationManager.AppSettings["QualaraStat"];
				bool statActive;
				// Scheduling is paused while QualaraStat is missing, unparsable or false; triggers
				// then keep their old dates and are not advanced.
				if(string.IsNullOrWhiteSpace(configTest) || !bool.TryParse(configTest, out statActive))
				{
					continue;
				}
				if(!statActive)
				{
					continue;
				}
				var found = false;
				var now = DateTime.Now;
				for(var i = 0; i < triggers.Length; ++i)
				{
					var trg = triggers[i];
					var date = triggers[i].Date;
					var delta = (now - date);
					// A trigger fires only within the first 60 seconds after its time; with a
					// 5-second poll it is seen about a dozen times in that window, so the Date
					// advance below is what stops repeats. If the loop stalls past the window,
					// that run is skipped and the trigger moves to the same time of day on the
					// next day that is still ahead.
					if(now <= date)
					{
						continue;
					}
					if(delta >= TimeSpan.FromSeconds(60))
					{
						// Example: the date is Monday 03:00 and now is Wednesday 10:00. The delta
						// is 2 days 7 hours, so Days is 2 and the new date is Thursday 03:00.
						triggers[i].Date = date.AddDays(delta.Days + 1);
						continue;
					}
					// A trigger's actions run one after another, each awaited in turn. An
					// exception from one action is logged and does not stop the others.
					foreach(var pair in trg.Actions)
					{
						try
						{
							var msg = "Tringger " + pair.Key + " at " + date.ToShortTimeString() + ".";
							QualaraHelper.WriteEntry(Log, msg);
                            await QualaraHelper.StartNewThreadTask(pair.Value, prevTrigger);
						}
						catch(Exception e)
						{
							QualaraHelper.WriteException(Log, e, e.ToString());
						}
					}
					prevTrigger = DateTime.Now;
					// The new date is counted from the scheduled time, not from now, so the time
					// of day stays fixed however long the actions took.
					triggers[i].Date = date.AddDays(1);
					found = true;
				}
				if(!found)
				{
					// Manual requests are checked only on polls where no trigger fired.
					QualaraHelper.SafeExecute(RunManuallyIfNeeded);
				}
				QualaraHelper.FlushLog();
			}
		}

		/// <summary>
		/// A manual request is any APP_settings row for this service whose key is an action key and
		/// whose contents are non-null. Each such row runs its action once.
		/// </summary>
		private static async void RunManuallyIfNeeded()
		{
			try
			{
				using(var ctx = QualaraDataHelper.CreateWellsiteContext())
				{
					var keys = DefaultTriggerActions.Keys.ToArray();
					var configuration = ctx.APP_settings.Where(f => f.uidApp == CeresModule.SvcId)
						.Where(f => f.contents != null)
						.Where(f => keys.Contains(f.key))
						.Select(f => f.key)
						.ToArray();
					foreach(var key in configuration)
					{
						if(!DefaultTriggerActions.TryGetValue(key, out var trg))
						{
							continue;
						}
						try
						{
							// The request is cleared before the action starts, so an action that
							// fails is not retried on the next poll.
							ctx.APP_settings.Where(f => f.uidApp == CeresModule.SvcId)
								.Where(f => f.key == key)
								.Set(f => f.contents, (string)null)
								.Update();
							QualaraDataHelper.LogEvent(DorneNixHelper.Identity, CeresModule.SvcId, CeresModule.SvcName, "Обновление данных [" + key + "] по запросу ");
							// Manual runs pass no previous-trigger argument, unlike scheduled
							// runs.
							await QualaraHelper.StartNewThreadTask(trg);
						}
						catch(Exception e)
						{
							QualaraHelper.WriteException(Log, e, e.ToDiagnosticString());
						}
					}
				}
			}
			catch(Exception ex)
			{
				QualaraHelper.WriteException(Log, ex, ex.ToDiagnosticString());
			}
		}

		/// <summary>
		/// Returns DateTime.MinValue when there is no row or its contents are null, so the "already
		/// done today" checks do not match. Otherwise the contents are parsed as an
		/// invariant-culture OLE Automation number, whose fractional part is the time of day.
		/// </summary>
		private static DateTime GetLastActionDate(QualaraContext ctx, string key)
		{
			var last = DateTime.MinValue;
			var from = ctx.APP_settings.Where(f => f.uidApp == CeresModule.SvcId).Where(f => f.key == key).Select(f => f.contents).FirstOrDefault();
			if(from != null)
			{
				last = DateTime.FromOADate(double.Parse(from, CultureInfo.InvariantCulture));
			}
			return last;
		}

		private static void SetLastActionDate(QualaraContext ctx, IIdentity identity, string key)
		{
			// Makes sure the application row exists before any setting is written for it; if it
			// already exists, only appType is rewritten.
			ctx.APP_ref_application.InsertOrUpdate(() => new APP_ref_application
			{
				dbid = CeresModule.SvcId,
				name = CeresModule.SvcName,
				recVersion = Guid.NewGuid(),
				appType = (byte)_APP_applicationType.Service
			}, t => new APP_ref_application
			{
				appType = (byte)_APP_applicationType.Service
			});

			// Written with the invariant culture so that GetLastActionDate's invariant parse reads
			// it back, whatever the machine's decimal separator.
			var dtBuffer = DateTime.Now.ToOADate().ToInvariantString();
			// The third lambda gives the match columns (user, application, key), so each service
			// account keeps its own row for the same key.
			ctx.APP_settings.InsertOrUpdate(
				() => new APP_settings
				{
					dbid = Guid.NewGuid(),
					userName = identity.Name,
					uidApp = CeresModule.SvcId,
					key = key,
					contents = dtBuffer
				},
				f => new APP_settings
				{
					contents = dtBuffer
				},
				() => new APP_settings
				{
					userName = identity.Name,
					uidApp = CeresModule.SvcId,
					key = key
				});

		}

		/// <summary>
		/// Looks in the Data folder under the base directory and returns null when the file is not
		/// there.
		/// </summary>
		private static string GetBodyHtml(string htmlFileName)
		{
			string bodyHtml = null;
			var htmpPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", htmlFileName);
			if(File.Exists(htmpPath))
			{
				bodyHtml = File.ReadAllText(htmpPath, Encoding.UTF8);
			}

			return bodyHtml;
		}

		internal static bool SendUnmatchedContractsMail(object obj) {
			var log = new StringBuilder();
			log.AppendLine("Рассылка уведомлений о несопоставленных договорах (начало)");
			var identity = WindowsIdentity.GetCurrent();
			try {
				using(var axCtx = QualaraDataHelper.CreateUdpsysContext()) 
				using(var ctx = QualaraDataHelper.CreateWellsiteContext()) {
					// The daily guard is skipped on the test server. The date is written only
					// after a successful pass, so a run that fails is attempted again at the next
					// trigger.
					var dt = GetLastActionDate(ctx, "LastUnmatchedContractsMailDate");
					if(dt.Date == DateTime.Today) {
						log.AppendLine("Рассылка уже осуществлялась");
						if(!QualaraDataHelper.IsRunningOnPvTestServer) {
							return false;
						}
					}
					// Ids of wells linked to at least one contract document through
					// document2object. A well appears once per link, which is harmless because
					// only membership is tested below.
					var correctRefWells =
						ctx.QUALARA_ref_well
							.Join(
								ctx.QUALARA_document2object,
								w => w.dbid,
								d2O => d2O.uidObject,
								(w, d2O) => new {w, d2O}
							)
							.Join(
								ctx.QUALARA_doc_contract,
								h => h.d2O.uidDocument,
								dc => dc.dbid,
								(h, dc) => h.w.dbid
							)
							.ToArray();

					var wellsWithoutContract = ctx.QUALARA_smb_well.Where(sw => !correctRefWells.Contains(sw.uidSmbGtm)).ToList();

					if (wellsWithoutContract.Any())
					{
						FindRolesAndSend(axCtx, ctx, wellsWithoutContract, identity, "ContractErrorBody", "Ошибка сопоставление номера договора с СЭД");
					}

					// Recorded even when every well matched, so the day counts as done either way.
					SetLastActionDate(ctx, identity, "LastUnmatchedContractsMailDate");
				}
				log.AppendLine("Рассылка уведомлений о несопоставленных затратах (конец)");
				QualaraDataHelper.LogEvent(identity, CeresModule.SvcId, CeresModule.SvcName, log.ToString());
				return true;
			}
			catch(Exception ex) {
				QualaraHelper.WriteException(Log, ex);
				QualaraDataHelper.LogEvent(identity, CeresModule.SvcId, CeresModule.SvcName, log.ToString(), ex.ToString());
				return false;
			}
			finally {
				QualaraHelper.WriteEntry(Log, log.ToString());
			}
		}
		/// <summary>
		/// The last-mailing date is written only after an item is sent. On a day with no due items
		/// nothing is recorded, so later triggers that day check again.
		/// </summary>
		internal static bool DashboardMail(object obj)
		{
			var identity = WindowsIdentity.GetCurrent();
			var handler = new WebRequestHandler
				{
					UseDefaultCredentials = true,
					UnsafeAuthenticatedConnectionSharing = true
				};
			using(var ctx = QualaraDataHelper.CreateWellsiteContext())
			using(var client = new HttpClient(handler))
			{
				var lastDate = GetLastActionDate(ctx, "LastDashboardMailingDate");
				if (lastDate.Date == DateTime.Today && !QualaraDataHelper.IsRunningOnPvTestServer)
				{
					return false;
				}
				var service = new DashboardService(Log);
				var url = service.GetDashboardMailingApiUrl();
				var items = service.RequestActualDashboardMailingItems(client, url);
				var utcNow = DateTime.UtcNow;
				// Lazily evaluated during the foreach. An item with Unknown frequency throws from
				// IsCorrectDay, and the exception leaves this method because nothing here catches
				// it.
				var actualItems = items.Where(item => IsCorrectDay(item, utcNow));
				foreach(var item in actualItems)
				{
					switch (item.Report)
					{
						case DashboardReportType.KpiReport:
							service.SendKpiReport(item);
							break;
						case DashboardReportType.RatingReport:
							service.SendRatingReport(item);
							break;
						default:
							Log.Error($"Неизвестный тип отчёта для рассылки {item.Report}");
							break;
					}
					SetLastActionDate(ctx, identity, "LastDashboardMailingDate");
				}
			}
			return true;
		}

		/// <summary>
		/// Day checks use the UTC date, which can differ from the local date near midnight.
		/// </summary>
		private static bool IsCorrectDay(ActualDashboardMailingItem item, DateTime utcNow)
			 {
			switch (item.Frequency)
			{
				case DashboardFrequencyType.EveryWeek:
					// Parsing ignores case and also accepts numbers, so the default "1" means
					// Monday. A number such as "9" parses but never matches any day.
					var rawData = ConfigurationManager.AppSettings.Get("dayOfWeek") ?? "1";
					if (!Enum.TryParse(rawData, true, out DayOfWeek dayOfWeek))
					{
						return false;
					}

					if (utcNow.DayOfWeek != dayOfWeek)
					{
						return false;
					}
					break;
				case DashboardFrequencyType.EveryMonth:
					var day = ConfigurationManager.AppSettings.Get("dayOfMonth") ?? "1";
					var parseResult = int.TryParse(day, out int dayOfMonth);
					// Lets a month that is too short still send on its last day. With dayOfMonth
					// 31 in a 28-day February, the 28th becomes the target day. If parsing fails,
					// dayOfMonth is 0 and the check below rejects every day.
					dayOfMonth = utcNow.Day == utcNow.DaysInMonth() && dayOfMonth > utcNow.Day
						             ? utcNow.DaysInMonth()
						             : dayOfMonth;

					if (!parseResult || utcNow.Day != dayOfMonth)
					{
						return false;
					}

					break;
				case DashboardFrequencyType.EveryDay:
					break;
				case DashboardFrequencyType.Unknown:
				default:
					throw new ArgumentOutOfRangeException(nameof(item.Frequency), item.Frequency, null);
			}
			return true;
		}

		/// <summary>
		/// Builds an xlsx report of the given vendor ids and mails it to dbUsers. The vendor query
		/// is enumerated once for the report and again by the body template callback.
		/// </summary>
		private static void SendContractorsNotification(IIdentity identity, IQueryable<REF_company> smbVendors, string dbUsers)
		{
			var reportData = new ReportData
				{
					Dbid = Guid.Empty,
					ReportID = QualaraReportHelper.MismatchedContractors,
					DateFrom = DateTime.Now,
					InclusiveDateTo = DateTime.Now,
					ObjectsType = v_company_structure.company,
					Objects = smbVendors.Select(t => t.dbid).ToArray(),
					ReportName = @"Несопоставленные подрядчики",
					ReportExt = ".xlsx",
					Args = string.Empty
				};
			var reportInfo = QualaraReportHelper.CreateQualaraReport(reportData, identity.Name);
			NotificationHelper.SendNotification(identity, "UnmatchedContractorsErrorBody",  "Отчет по не сопоставленным подрядчикам в СМБ с подрядчиками в SAP", null, dbUsers, str => NotificationBodyHelper.ModifyContractorsErrorTemplate(str, smbVendors), new AttachmentInfo($@"{reportData.ReportName}.xlsx", reportInfo.Body));

		}

		/// <summary>
		/// Calls the plan API with obj's string form as companyId, blocking on the result. The
		/// finally block always logs an event, so an exception produces two events and success
		/// produces one with an empty log.
		/// </summary>
		internal static bool CalculateOperationalPlanAll(object obj)
		{
			var identity = WindowsIdentity.GetCurrent();
			var log = new StringBuilder();
			try
			{
				var api = ConfigurationManager.AppSettings["DrillProjectApi"];
				if (String.IsNullOrWhiteSpace(api))
				{
					log.AppendLine("Appsetting DrillProjectApi is empty");
					return false;
				}
				HttpHelper.Uri = api;
				using(var client = HttpHelper.CreateHttpClient())
				{
					var response = client.GetAsync($"api/CalculateOperationalPlanAll?companyId={obj}").Result;
					if (!response.IsSuccessStatusCode)
					{
						var responseString = response.Content.ReadAsStringAsync().Result;
						log.AppendLine(responseString);
						return false;
					}
					return true;
				}
			}
			catch(Exception ex)
			{
				QualaraHelper.WriteException(Log, ex);
				QualaraDataHelper.LogEvent(identity, CeresModule.SvcId, CeresModule.SvcName, log.ToString(), ex.ToString());
				return false;
			}
			finally
			{
				QualaraDataHelper.LogEvent(identity, CeresModule.SvcId, CeresModule.SvcName, log.ToString());
			}
		}

		/// <summary>
		/// True only when every normalised contract id is a prefix of some agreement's normalised
		/// externalID with a non-null link. An empty input returns true, because All is vacuously
		/// true. The agreement list is fetched once and searched again for each id.
		/// </summary>
		private static bool HasLotusLink(IEnumerable<string> internalContracts)
		{
			var lotusAgreements = QualaraAnaliticHelperEx.GetAgreementItems();
			return internalContracts.Select(QualaraIntegrationHelper.NormalizeContractId)
				.Select(id => lotusAgreements
							.Where(f => f.externalID != null)
							.Where(f => QualaraIntegrationHelper.NormalizeContractId(f.externalID)
											.StartsWith(id, StringComparison.InvariantCultureIgnoreCase))
							.Select(f => f.link)
							.FirstOrDefault())
				.All(link => link != null);
		}
	}
}
