// Replacement of the product's qualara.Helpers assembly (missing here): logging and thread helpers.
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace qualara.Helpers
{
	public static class QualaraHelper
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

		public static void WriteException(ILogger log, Exception exception, string message = null)
		{
			(log ?? Log).Error(exception, message ?? exception.Message);
		}

		public static void WriteEntry(ILogger log, string message)
		{
			(log ?? Log).Info(message);
		}

		public static void FlushLog()
		{
			LogManager.Flush();
		}

		/// <summary>Runs the action on a new thread; the task ends with its result.</summary>
		public static Task<bool> StartNewThreadTask(Func<object, bool> action, object arg = null)
		{
			return StartNewThreadTask(() => Task.FromResult(action(arg)), ApartmentState.MTA);
		}

		/// <summary>Runs the function on a new thread of the given apartment and waits there for its task.</summary>
		public static Task<T> StartNewThreadTask<T>(Func<Task<T>> function, ApartmentState state)
		{
			// The awaiting code goes on elsewhere, not inside SetResult on this thread.
			var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			var thread = new Thread(() =>
			{
				try
				{
					completion.SetResult(function().GetAwaiter().GetResult());
				}
				catch (Exception e)
				{
					completion.SetException(e);
				}
			}) { IsBackground = true };
			thread.TrySetApartmentState(state);
			thread.Start();
			return completion.Task;
		}

		/// <summary>Runs the action; an exception is logged and gives false.</summary>
		public static bool SafeExecute(Action action)
		{
			try
			{
				action();
				return true;
			}
			catch (Exception e)
			{
				WriteException(Log, e);
				return false;
			}
		}

		/// <summary>Runs the function; an exception is logged at the given level and gives the default value.</summary>
		public static T SafeExecute<T>(Func<T> function, T defaultValue, TraceEventType eventType, string message)
		{
			try
			{
				return function();
			}
			catch (Exception e)
			{
				var level = eventType <= TraceEventType.Error ? LogLevel.Error : eventType == TraceEventType.Warning ? LogLevel.Warn : LogLevel.Info;
				Log.Log(level, e, message ?? e.Message);
				return defaultValue;
			}
		}
	}
}
