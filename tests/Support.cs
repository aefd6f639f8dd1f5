using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using MySqlConnector;
using Xunit;

// The tests share one database and the process-wide settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Qualara.Scheduler.Tests
{
	internal static class Support
	{
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
		public static readonly Assembly Program = Assembly.Load("Qualara.Scheduler");

		public static Type Type(string name) => Program.GetType(name, true);

		/// <summary>Calls a static member of the program, private ones too, and throws what it throws.</summary>
		public static object Call(Type type, string method, params object[] args)
		{
			try
			{
				return type.GetMethod(method, BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		/// <summary>Sets (or with null removes) a setting of this process's configuration.</summary>
		public static void Setting(string key, string value)
		{
			// Mono builds ConfigurationManager.AppSettings anew from its cached configuration at each
			// read, so the change goes into that configuration.
			var system = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			var settings = ((Configuration)system.GetType().GetProperty("Configuration", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(system)).AppSettings.Settings;
			settings.Remove(key);
			if (value != null)
				settings.Add(key, value);
		}

		public static MySqlConnection Connect(string name = "DraledexDatabaseServer")
		{
			var connection = new MySqlConnection(ConfigurationManager.ConnectionStrings[name].ConnectionString);
			connection.Open();
			return connection;
		}

		/// <summary>Runs SQL with the arguments as parameters @p0, @p1, ...; gives the first value of the first row, null for NULL.</summary>
		public static object Sql(string sql, params object[] args)
		{
			using (var connection = Connect())
			using (var command = new MySqlCommand(sql, connection))
			{
				for (var i = 0; i < args.Length; i++)
					command.Parameters.AddWithValue("@p" + i, args[i]);
				var value = command.ExecuteScalar();
				return value is DBNull ? null : value;
			}
		}

		/// <summary>A copy of the built program in a new folder, with the settings changed as given.</summary>
		public static string CopyProgram(IDictionary<string, string> settings = null, string pickupDirectory = null)
		{
			var dir = NewFolder();
			foreach (var file in Directory.GetFiles(Path.Combine(Root, "src", "bin", "Release", "net48"), "*", SearchOption.AllDirectories))
			{
				var target = Path.Combine(dir, file.Substring(Path.Combine(Root, "src", "bin", "Release", "net48").Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
			var configFile = Path.Combine(dir, "Qualara.Scheduler.exe.config");
			var config = XDocument.Load(configFile);
			foreach (var pair in settings ?? new Dictionary<string, string>())
			{
				config.Root.Element("appSettings").Elements("add").Where(f => (string)f.Attribute("key") == pair.Key).Remove();
				config.Root.Element("appSettings").Add(new XElement("add", new XAttribute("key", pair.Key), new XAttribute("value", pair.Value)));
			}
			if (pickupDirectory != null)
				config.Descendants("specifiedPickupDirectory").Single().SetAttributeValue("pickupDirectoryLocation", pickupDirectory);
			config.Save(configFile);
			return dir;
		}

		public static string NewFolder()
		{
			var dir = Path.Combine(Path.GetTempPath(), "qualara-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>Runs the program in the console with the given standard input; gives what it printed.</summary>
		public static string RunConsole(string dir, string input, string workingDirectory = null)
		{
			using (var process = Start("mono", $"\"{Path.Combine(dir, "Qualara.Scheduler.exe")}\"", workingDirectory ?? dir, true))
			{
				var output = process.StandardOutput.ReadToEndAsync();
				process.StandardInput.Write(input);
				process.StandardInput.Close();
				Assert.True(process.WaitForExit(180000), "The program did not end.");
				return output.Result;
			}
		}

		/// <summary>Starts the program in service mode under mono-service.</summary>
		public static Process StartService(string dir)
		{
			return Start("mono-service", $"--no-daemon -d:\"{dir}\" -l:\"{Path.Combine(dir, "service.lock")}\" Qualara.Scheduler.exe", dir, false);
		}

		public static Process Start(string file, string arguments, string workingDirectory, bool redirect)
		{
			return Process.Start(new ProcessStartInfo(file, arguments)
			{
				WorkingDirectory = workingDirectory,
				UseShellExecute = false,
				RedirectStandardInput = redirect,
				RedirectStandardOutput = redirect,
				RedirectStandardError = redirect
			});
		}

		public static void Stop(Process process)
		{
			if (!process.HasExited)
				process.Kill();
			process.WaitForExit();
			process.Dispose();
		}

		/// <summary>The program's log file so far.</summary>
		public static string Log(string dir)
		{
			var file = Path.Combine(dir, "logs", "Qualara.Scheduler.log");
			if (!File.Exists(file))
				return string.Empty;
			using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (var reader = new StreamReader(stream))
				return reader.ReadToEnd();
		}

		public static int Count(string text, string part)
		{
			var count = 0;
			for (var i = text.IndexOf(part, StringComparison.Ordinal); i >= 0; i = text.IndexOf(part, i + part.Length, StringComparison.Ordinal))
				count++;
			return count;
		}

		/// <summary>Waits up to the given seconds until the condition holds.</summary>
		public static bool WaitFor(Func<bool> condition, int seconds)
		{
			var end = DateTime.Now.AddSeconds(seconds);
			while (!condition())
			{
				if (DateTime.Now > end)
					return false;
				Thread.Sleep(500);
			}
			return true;
		}
	}
}
