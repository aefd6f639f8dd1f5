/*
 * Fetches the dashboard mailing items due in the current UTC hour from a report API, then mails a
 * generated PowerPoint report to one user or to every user of a role. The caller builds the URL
 * with GetDashboardMailingApiUrl and passes it to RequestActualDashboardMailingItems. It then
 * hands each item to SendKpiReport or SendRatingReport, which block on SendReportToUser or
 * SendReportToRole. Those resolve recipients and companies from the user database and call
 * PrepareAndSendDashboard. That method starts report creation, polls until the report row is
 * finished, and sends the file as a mail attachment.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using CodeJam.Strings;
using qualara.Api;
using Qualara.Db;
using Qualara.Db.Integration.Smb;
using qualara.Helpers;
using qualara.model.Api;
using qualara.reports;
using LinqToDB;
using NLog;
using Newtonsoft.Json;

namespace Qualara.Scheduler.Services
{
    internal class DashboardService
    {
        /// <summary>
        /// Each header is used as the mail subject and also replaces %report_type% in the mail body
        /// template.
        /// </summary>
        private const string KpiReportHeader = "КПЭ по Бурению и ЗБС";
        private const string DzoRatingHeader = "Рейтинг ДО по бурению";

        internal DashboardService(ILogger logger)
        {
            Log = logger;
        }

        internal ILogger Log { get; }


        internal string GetDashboardMailingApiUrl()
        {
            var uriBuilder = new UriBuilder(ConfigurationManager.AppSettings["QualaraReportApi"]);

            uriBuilder.Path = uriBuilder.Path.TrimEnd('/') + "/api/dashboard/mailing";
            // The window is the current UTC hour to the next. Hours are not zero-padded and wrap
            // at midnight, so at 23:40 UTC this gives startTime=23:00&endTime=0:00, and at 09:15
            // it gives startTime=9:00&endTime=10:00.
            uriBuilder.Query = $"startTime={DateTime.UtcNow.Hour}:00&endTime={DateTime.UtcNow.AddHours(1).Hour}:00";

            return uriBuilder.ToString();
        }

        /// <summary>
        /// The call blocks until the response is read. Any failure is logged and yields an empty
        /// array, but a body that deserializes to null returns null.
        /// </summary>
        internal ActualDashboardMailingItem[] RequestActualDashboardMailingItems(HttpClient httpClient, string apiUrl)
        {
            try
            {
                ActualDashboardMailingItem[] model = null;

                // If GetAsync faults, reading Result inside the continuation throws, so the
                // continuation faults. Wait then rethrows that as an AggregateException, which the
                // catch below handles.
                httpClient.GetAsync(apiUrl).ContinueWith(
                    taskwithresponse =>
                    {
                        using var response = taskwithresponse.Result;
                        var jsonString = response.Content.ReadAsStringAsync();
                        jsonString.Wait();

                        model = JsonConvert.DeserializeObject<ActualDashboardMailingItem[]>(jsonString.Result);
                    }).Wait();

                return model;
            }
            catch (Exception ex)
            {
                QualaraHelper.WriteException(Log, ex);
            }

            return Array.Empty<ActualDashboardMailingItem>();
        }

        internal void SendKpiReport(ActualDashboardMailingItem item)
        {
            // UserId takes precedence, and RoleId is used only when no user is set. Wait blocks
            // until the mail is sent and surfaces any failure, including a timeout, as an
            // AggregateException.
            if (item.UserId.HasValue)
            {
                SendReportToUser(item.UserId, QualaraReportHelper.КПЭ_По_Бурению_И_ЗБС, KpiReportHeader).Wait();
            }
            else
            {
                SendReportToRole(item.RoleId, QualaraReportHelper.КПЭ_По_Бурению_И_ЗБС, KpiReportHeader).Wait();
            }
        }

        internal void SendRatingReport(ActualDashboardMailingItem item)
        {
            if (item.UserId.HasValue)
            {
                SendReportToUser(item.UserId, QualaraReportHelper.РейтингДоПоБурению, DzoRatingHeader).Wait();
            }
            else
            {
                SendReportToRole(item.RoleId, QualaraReportHelper.РейтингДоПоБурению, DzoRatingHeader).Wait();
            }
        }

        /// <summary>
        /// The task ends when the mail is sent, or with the exception that stopped it.
        /// </summary>
        internal async Task SendReportToRole(int? roleId, Guid reportType, string subject)
        {
            // The current process identity starts the report, is recorded as its creator, and
            // opens the report database context. It is disposed only after the awaited send below
            // finishes.
            using var identity = WindowsIdentity.GetCurrent();

            using var udpCtx = QualaraDataHelper.CreateUdpsysContext();
            // These are the login names of all users holding the profile. They are joined with ";"
            // into the single recipient string passed below.
            var users = udpCtx.udp_UserProfiles.Where(up => up.idProfile == roleId)
                .Join(udpCtx.udp_Users, up => up.idUser, u => u.id, (up, u) => u.name).ToArray();

            if (!users.Any())
            {
                QualaraHelper.WriteEntry(Log, $"Пользователи с ролью с ID={roleId} не были найден");
                return;
            }

            // A role maps to the single company of its profile; a profile without a company is
            // skipped.
            var dzos = udpCtx.udp_Profiles.Where(t => t.id == roleId).Where(t => t.uidCompany.HasValue).Select(t => t.uidCompany!.Value).ToArray();

            if (!dzos.Any())
            {
                QualaraHelper.WriteEntry(Log, $"ДО для роли с ID={roleId} не были найдены");
                return;
            }

            await PrepareAndSendDashboard(subject, identity, reportType, dzos, users.Join(";"));
        }

        private async Task PrepareAndSendDashboard(string subject, IIdentity identity, Guid reportType, Guid[] dzos, string users)
        {
            // DateFrom and InclusiveDateTo are both set to the same local moment.
            var date = DateTime.Now;

            var rData = new ReportData
            {
                ReportID = reportType,
                ReportExt = ".pptx",
                DateFrom = date,
                InclusiveDateTo = date,
                ObjectsType = v_company_structure.company,
                Objects = dzos,
                CreatorName = identity.Name
            };

            // Creation only begins here, and the returned Dbid is what the loop below polls for.
            var rGuid = QualaraReportHelper.BeginCreateReport(identity, rData);

            // Polling and sending run as a task on a new STA thread. Awaiting it carries the
            // timeout or send exception back to the caller; the returned true is only the task's
            // result.
            await QualaraHelper.StartNewThreadTask(async () =>
            {
                using (var ctx = QualaraDataHelper.CreateWellsiteContext(identity))
                {
                    QUALARA_report report;
                    // Polls every 2 seconds until the report row has a creation end time; a report
                    // not built within DashboardReportTimeout (one hour by default) fails the send.
                    var deadline = DateTime.Now + TimeSpan.Parse(ConfigurationManager.AppSettings.Get("DashboardReportTimeout") ?? "01:00:00");
                    // A missing row gives null through the ?. operator, so the loop keeps waiting
                    // both before the row exists and while it is unfinished.
                    while ((report = ctx.QUALARA_report.FirstOrDefault(t => t.dbid == rGuid.Dbid))?.timeCreationEnd == null)
                    {
                        if (DateTime.Now > deadline)
                            throw new TimeoutException($"Отчёт {rGuid.Dbid} не построен за отведённое время");
                        await Task.Delay(TimeSpan.FromSeconds(2));
                    }

                    // The attachment name is the report name with double quotes removed, plus its
                    // extension. For example, Rating "A" with .pptx gives Rating A.pptx.
                    NotificationHelper.SendNotification(identity, "DashboardBody", subject, null,
                        users,
                        str => str.Replace("%report_type%", subject),
                        new AttachmentInfo(
                            $"{report.name.Replace("\"", "")}{report.reportExtension}",
                            report.reportBytes));
                }

                return true;
            }, ApartmentState.STA);
        }

        /// <summary>
        /// The task ends as SendReportToRole's does.
        /// </summary>
        public async Task SendReportToUser(int? userId, Guid reportType, string subject)
        {
            using var identity = WindowsIdentity.GetCurrent();

            using var udpCtx = QualaraDataHelper.CreateUdpsysContext();
            // SingleOrDefault throws if more than one user row has this id.
            var user = udpCtx.udp_Users.SingleOrDefault(t => t.id == userId);

            if (user == null)
            {
                QualaraHelper.WriteEntry(Log, $"Пользователь с ID={userId} не был найден");
                return;
            }

            // Companies come from all profiles of the user. Distinct sends each company once, even
            // when two profiles share it.
            var dzos = udpCtx.udp_UserProfiles.Where(up => up.idUser == userId).Join(udpCtx.udp_Profiles, up => up.idProfile, p => p.id, (up, p) => p)
                .Where(h => h.uidCompany.HasValue).Select(h => h.uidCompany!.Value).Distinct().ToArray();

            if (!dzos.Any())
            {
                QualaraHelper.WriteEntry(Log, $"ДО для пользователя с ID={userId} не были найдены");
                return;
            }

            await PrepareAndSendDashboard(subject, identity, reportType, dzos, user.name);
        }
    }
}
