/*
 * Wraps precompiled log message delegates in null-tolerant extension methods so job code can log
 * cycle and per-job events without checking for a logger. Every message starts with a shared
 * DB/User prefix, and each method passes database and user first, then any extra value, matching
 * the placeholder order in its template.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Aras.Server.Agent.Jobs.Infrastructure
{
	internal static class LoggerExtensions
	{
		/// <summary>
		/// The {DB} and {User} placeholders are filled positionally from the first two delegate
		/// arguments, so every template built on this prefix must receive db then user.
		/// </summary>
		private const string JobsLogPrefix = "Job (DB='{DB}', User='{User}'): ";

		/// <summary>
		/// LoggerMessage.Define parses the template once here; ids 1001 to 1004 cover cycle life
		/// events, with the Failed one at Error level.
		/// </summary>
		private static readonly Action<ILogger, string, string, Exception?> JobsCycleStartedAction =
			LoggerMessage.Define<string, string>(LogLevel.Information, new EventId(1001, "CycleStarted"), JobsLogPrefix + "Processing cycle started.");
		
		private static readonly Action<ILogger, string, string, Exception?> JobsCycleFinishedAction =
			LoggerMessage.Define<string, string>(LogLevel.Information, new EventId(1002, "CycleFinished"), JobsLogPrefix + "Processing cycle finished.");

		private static readonly Action<ILogger, string, string, Exception?> JobsCycleStoppedAction =
			LoggerMessage.Define<string, string>(LogLevel.Information, new EventId(1003, "CycleStopped"), JobsLogPrefix + "Processing cycle execution stopped.");

		private static readonly Action<ILogger, string, string, Exception?> JobsCycleFailedAction =
			LoggerMessage.Define<string, string>(LogLevel.Error, new EventId(1004, "CycleFailed"), JobsLogPrefix + "Processing cycle FAILED.");
		
		/// <summary>
		/// The count arrives as a string already formatted by the caller, e.g. "3", and fills
		/// {JobsCount} as the third argument.
		/// </summary>
		private static readonly Action<ILogger, string, string, string, Exception?> GetScheduledJobsToExecuteAction =
			LoggerMessage.Define<string, string, string>(LogLevel.Information, new EventId(1200, nameof(GetScheduledJobsToExecuteAction)), JobsLogPrefix + "Process of '{JobsCount}' jobs started.");
		
		private static readonly Action<ILogger, string, string, string, Exception?> ProcessScheduledJobAction =
			LoggerMessage.Define<string, string, string>(LogLevel.Information, new EventId(1201, nameof(ProcessScheduledJob)), JobsLogPrefix + "'{JobId}' job created.");
		
		private static readonly Action<ILogger, string, string, string, Exception?> ProcessScheduledJobFailedAction =
			LoggerMessage.Define<string, string, string>(LogLevel.Error, new EventId(1202, nameof(ProcessScheduledJobFailed)), JobsLogPrefix + "'{JobId}' job creation failed.");
		
		/// <summary>
		/// Logged at Debug level, so it only appears when that level is enabled.
		/// </summary>
		private static readonly Action<ILogger, string, string, Exception?> JobsGetServerConnectionAction =
			LoggerMessage.Define<string, string>(LogLevel.Debug, new EventId(1000, "GetServerConnection"), JobsLogPrefix + "Get innovator server connection.");

		public static void JobsCycleStarted(this ILogger logger, string db, string user)
		{
			// A null logger makes every method here a no-op, which lets callers hold an optional
			// logger.
			if (logger != null)
			{
				JobsCycleStartedAction(logger, db, user, null);
			}
		}
		
		public static void JobsCycleFinished(this ILogger logger, string db, string user)
		{
			if (logger != null)
			{
				JobsCycleFinishedAction(logger, db, user, null);
			}
		}

		public static void JobsCycleStopped(this ILogger logger, string db, string user)
		{
			if (logger != null)
			{
				JobsCycleStoppedAction(logger, db, user, null);
			}
		}

		public static void JobsCycleFailed(this ILogger logger, string db, string user, Exception ex)
		{
			if (logger != null)
			{
				JobsCycleFailedAction(logger, db, user, ex);
			}
		}
		
		public static void GetScheduledJobsToExecute(this ILogger logger, string db, string user, string jobsCount)
		{
			if (logger != null)
			{
				GetScheduledJobsToExecuteAction(logger, db, user, jobsCount, null);
			}
		}
		
		public static void ProcessScheduledJob(this ILogger logger, string db, string user, string jobId)
		{
			if (logger != null)
			{
				ProcessScheduledJobAction(logger, db, user, jobId, null);
			}
		}
		
		/// <summary>
		/// The exception comes first in the signature but is handed to the delegate last, where it
		/// is attached to the log entry rather than formatted into the text.
		/// </summary>
		public static void ProcessScheduledJobFailed(this ILogger logger, Exception ex, string db, string user, string jobId)
		{
			if (logger != null)
			{
				ProcessScheduledJobFailedAction(logger, db, user, jobId, ex);
			}
		}
		
		public static void JobsGetServerConnection(this ILogger logger, string db, string user)
		{
			if (logger != null)
			{
				JobsGetServerConnectionAction(logger, db, user, null);
			}
		}
	}
}
