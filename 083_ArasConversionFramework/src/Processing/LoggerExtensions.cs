/*
 * Defines five structured log messages for conversion processing, each prefixed with the rule,
 * database and user, and exposes them as ILogger extension methods. Each method does nothing when
 * the logger is null, so the task processor can call them unconditionally even when it was built
 * without a logger.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Aras.ConversionFramework.Processing
{
    internal static class LoggerExtensions
    {
        /// <summary>
        /// The three placeholders are filled by the rule, db and user arguments, which come first
        /// in every call below.
        /// </summary>
        private const string ConversionLogPrefix = "Conversion (RuleName='{RuleName}', DB='{DB}', User='{User}'): ";

        /// <summary>
        /// LoggerMessage.Define parses the template once and returns a delegate. Placeholders are
        /// bound by position, so argument order must match the template. Event IDs run from 1101 to
        /// 1105.
        /// </summary>
        private static readonly Action<ILogger, string, string, string, string, string, Exception> GetAvailableTaskAction =
       LoggerMessage.Define<string, string, string, string, string>(
                LogLevel.Debug,
                new EventId(1101, nameof(GetAvailableTask)),
                ConversionLogPrefix + "'{TaskCount}' tasks out of '{MaxCount}' max allowed tasks can be handled.");

        /// <summary>
        /// Logged at Information, whereas the availability check above is logged at Debug only.
        /// </summary>
        private static readonly Action<ILogger, string, string, string, string, string, Exception> GetConversionTaskForProcessAction =
       LoggerMessage.Define<string, string, string, string, string>(
                LogLevel.Information,
                new EventId(1102, nameof(GetConversionTaskForProcess)),
                ConversionLogPrefix + "Process of '{TaskCount}' tasks out of '{MaxCount}' allowed tasks started.");

        private static readonly Action<ILogger, string, string, string, string, Exception> TaskStartedAction =
       LoggerMessage.Define<string, string, string, string>(
                LogLevel.Information,
                new EventId(1103, nameof(TaskStarted)),
                ConversionLogPrefix + "'{TaskId}' task started.");

        private static readonly Action<ILogger, string, string, string, string, Exception> TaskFinishedAction =
       LoggerMessage.Define<string, string, string, string>(
                LogLevel.Information,
                new EventId(1104, nameof(TaskFinished)),
                ConversionLogPrefix + "'{TaskId}' task finished.");

        /// <summary>
        /// This is the only Error-level message. The exception goes in the delegate's last
        /// argument, so it is attached to the log entry.
        /// </summary>
        private static readonly Action<ILogger, string, string, string, string, Exception> TaskFailedAction =
       LoggerMessage.Define<string, string, string, string>(
                LogLevel.Error,
                new EventId(1105, nameof(TaskFailed)),
                ConversionLogPrefix + "'{TaskId}' task failed.");

        /// <summary>
        /// taskCount and maxCount arrive as strings that are already formatted.
        /// </summary>
        public static void GetAvailableTask(this ILogger logger, string rule, string db, string user, string taskCount, string maxCount)
        {
            if (logger != null)
            {
                // null fills the exception slot because there is no error to attach.
                GetAvailableTaskAction(logger, rule, db, user, taskCount, maxCount, null);
            }
        }

        public static void GetConversionTaskForProcess(this ILogger logger, string rule, string db, string user, string taskCount, string maxCount)
        {
            if (logger != null)
            {
                GetConversionTaskForProcessAction(logger, rule, db, user, taskCount, maxCount, null);
            }
        }

        public static void TaskStarted(this ILogger logger, string rule, string db, string user, string taskId)
        {
            if (logger != null)
            {
                TaskStartedAction(logger, rule, db, user, taskId, null);
            }
        }

        public static void TaskFinished(this ILogger logger, string rule, string db, string user, string taskId)
        {
            if (logger != null)
            {
                TaskFinishedAction(logger, rule, db, user, taskId, null);
            }
        }

        /// <summary>
        /// The exception comes first in this method's parameters but is forwarded last, the slot
        /// LoggerMessage reserves for it.
        /// </summary>
        public static void TaskFailed(this ILogger logger, Exception ex, string rule, string db, string user, string taskId)
        {
            if (logger != null)
            {
                TaskFailedAction(logger, rule, db, user, taskId, ex);
            }
        }
    }
}
