// Stand-in of the product's report web API (an outside service that cannot be had here). It serves
// only GET /api/dashboard/mailing?startTime=H:00&endTime=H:00: the subscriptions of the JSON file it
// is started with (UserId or RoleId, Report, Frequency, Time as HH:mm in UTC) whose time lies in
// [startTime, endTime), without their Time.
//   mono ReportApi.exe <port> <subscriptions.json>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ReportApi
{
	internal static class Program
	{
		private static void Main(string[] args)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add($"http://localhost:{args[0]}/");
			listener.Start();
			Console.WriteLine($"Report API stand-in on port {args[0]}");
			while (true)
			{
				var context = listener.GetContext();
				var response = context.Response;
				try
				{
					if (!context.Request.Url.AbsolutePath.TrimEnd('/').EndsWith("/api/dashboard/mailing"))
					{
						response.StatusCode = 404;
						continue;
					}
					var start = TimeSpan.Parse(context.Request.QueryString["startTime"]);
					var end = TimeSpan.Parse(context.Request.QueryString["endTime"]);
					var items = JArray.Parse(File.ReadAllText(args[1]))
						.Cast<JObject>()
						.Where(item =>
						{
							var time = TimeSpan.Parse((string)item["Time"]);
							return start < end ? time >= start && time < end : time >= start || time < end;
						})
						.ToArray();
					foreach (var item in items)
						item.Remove("Time");
					var body = Encoding.UTF8.GetBytes(new JArray(items).ToString());
					response.ContentType = "application/json; charset=utf-8";
					response.OutputStream.Write(body, 0, body.Length);
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
					response.StatusCode = 500;
				}
				finally
				{
					response.Close();
				}
			}
		}
	}
}
