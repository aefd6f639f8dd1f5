// Replacement of the product's qualara.Helpers assembly (missing here): mail notifications sent by
// SmtpClient as App.config's system.net/mailSettings sets it.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;
using System.Security.Principal;
using System.Text;
using Qualara.Db;

namespace qualara.Helpers
{
	public class AttachmentInfo
	{
		public AttachmentInfo(string fileName, byte[] content)
		{
			FileName = fileName;
			Content = content;
		}

		public string FileName { get; }
		public byte[] Content { get; }
	}

	public static class NotificationHelper
	{
		/// <summary>
		/// Mails the template Data/&lt;bodyName&gt;.html, passed through modifyBody, to the addresses in
		/// <paramref name="to"/> and to the users named in <paramref name="dbUsers"/> (both ';'-separated).
		/// </summary>
		public static void SendNotification(IIdentity identity, string bodyName, string subject, string to, string dbUsers,
			Func<string, string> modifyBody, params AttachmentInfo[] attachments)
		{
			var body = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", bodyName + ".html"), Encoding.UTF8);
			var names = (dbUsers ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			string[] emails;
			using (var udpCtx = QualaraDataHelper.CreateUdpsysContext())
				emails = udpCtx.udp_Users.Where(u => names.Contains(u.name) && u.email != null).Select(u => u.email).ToArray();
			var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
			// Mono's SmtpClient takes the host and the sender from the configuration, but not the
			// delivery method and the pickup folder.
			using (var message = new MailMessage { Subject = subject, Body = modifyBody?.Invoke(body) ?? body, IsBodyHtml = true, BodyEncoding = Encoding.UTF8 })
			using (var client = new SmtpClient { DeliveryMethod = smtp.DeliveryMethod, PickupDirectoryLocation = smtp.SpecifiedPickupDirectory.PickupDirectoryLocation })
			{
				foreach (var address in (to ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Concat(emails))
					message.To.Add(address.Trim());
				foreach (var attachment in attachments ?? new AttachmentInfo[0])
					message.Attachments.Add(new Attachment(new MemoryStream(attachment.Content), attachment.FileName));
				client.Send(message);
			}
		}
	}

	public static class NotificationBodyHelper
	{
		public static string ModifyContractorsErrorTemplate(string template, IQueryable<REF_company> companies)
		{
			return template.Replace("%contractors%", string.Join("<br/>", companies.Select(f => f.dbid).ToArray()));
		}
	}
}
