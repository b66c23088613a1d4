/*
 * Defines structured log messages for conversion and replication processing cycles and exposes
 * them as ILogger extension methods. The static constructor builds each message once with
 * LoggerMessage.Define into a cached delegate held in a static field. Every public method only
 * forwards its arguments to one of those delegates. Conversion messages carry rule, database and
 * user, replication messages carry database and user, and the force-conversion and transaction
 * messages use their own templates.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Aras.Server.Agent.Service.Extensions
{
    internal static class LoggerExtensions
    {
        /// <summary>
        /// Placeholders are bound by position, not by name: LoggerMessage.Define fills RuleName, DB
        /// and User from the first three type arguments in order, so any template built on this
        /// prefix needs three leading string parameters. For example, ('R1', 'Db1', 'admin')
        /// renders as Conversion (RuleName='R1', DB='Db1', User='admin'): followed by the message
        /// text.
        /// </summary>
        private const string ConversionLogPrefix = "Conversion (RuleName='{RuleName}', DB='{DB}', User='{User}'): ";
        /// <summary>
        /// Supplies two leading placeholders, DB then User, so every replication delegate takes
        /// those two strings before any extra value.
        /// </summary>
        private const string ReplicationLogPrefix = "Replication (DB='{DB}', User='{User}'): ";

        /// <summary>
        /// Each field's generic arity is its template's placeholder count plus the trailing
        /// Exception, and the fields are assigned only in the static constructor.
        /// </summary>
        private static readonly Action<ILogger, string, string, string, Exception> ConversionGetServerConnectionAction;
        private static readonly Action<ILogger, string, string, Exception> ReplicationGetServerConnectionAction;

        private static readonly Action<ILogger, string, string, string, Exception> ConversionCycleStartedAction;
        private static readonly Action<ILogger, string, string, Exception> ReplicationCycleStartedAction;

        private static readonly Action<ILogger, string, string, string, Exception> ConversionCycleFinishedAction;
        private static readonly Action<ILogger, string, string, Exception> ReplicationCycleFinishedAction;

        private static readonly Action<ILogger, string, string, string, Exception> ConversionCycleStoppedAction;
        private static readonly Action<ILogger, string, string, Exception> ReplicationCycleStoppedAction;

        private static readonly Action<ILogger, string, string, string, Exception> ConversionCycleFailedAction;
        private static readonly Action<ILogger, string, string, Exception> ReplicationCycleFailedAction;

        private static readonly Action<ILogger, string, string, Exception> StartingForceConversionAction;
        private static readonly Action<ILogger, string, string, string, Exception> ForceConversionTaskQueuedAction;
        private static readonly Action<ILogger, Exception> ConversionForceCycleFailedAction;

        private static readonly Action<ILogger, string, string, string, Exception> StartReplicationTransactionAction;
        private static readonly Action<ILogger, string, string, string, Exception> ReplicationTransactionFailedAction;

        /// <summary>
        /// Runs once, before the first use of any member. LoggerMessage.Define throws if a
        /// template's placeholder count differs from its type arguments, so such a mismatch shows
        /// up as a TypeInitializationException on the first log call rather than at compile time.
        /// </summary>
        static LoggerExtensions()
        {
            // Conversion and replication variants reuse the same event ids and names (1000 through
            // 1004), and only the message prefix tells them apart, so filtering by EventId alone
            // catches both.
            ConversionGetServerConnectionAction = LoggerMessage.Define<string, string, string>(
                LogLevel.Debug,
                new EventId(1000, "GetServerConnection"),
                ConversionLogPrefix + "Get innovator server connection.");

            ReplicationGetServerConnectionAction = LoggerMessage.Define<string, string>(
                LogLevel.Debug,
                new EventId(1000, "GetServerConnection"),
                ReplicationLogPrefix + "Get innovator server connection.");

            ConversionCycleStartedAction = LoggerMessage.Define<string, string, string>(
                LogLevel.Information,
                new EventId(1001, "CycleStarted"),
                ConversionLogPrefix + "Processing cycle started.");

            ReplicationCycleStartedAction = LoggerMessage.Define<string, string>(
                LogLevel.Information,
                new EventId(1001, "CycleStarted"),
                ReplicationLogPrefix + "Processing cycle started.");

            ConversionCycleFinishedAction = LoggerMessage.Define<string, string, string>(
                LogLevel.Information,
                new EventId(1002, "CycleFinished"),
                ConversionLogPrefix + "Processing cycle finished.");

            ReplicationCycleFinishedAction = LoggerMessage.Define<string, string>(
                LogLevel.Information,
                new EventId(1002, "CycleFinished"),
                ReplicationLogPrefix + "Processing cycle finished.");

            ConversionCycleStoppedAction = LoggerMessage.Define<string, string, string>(
                LogLevel.Information,
                new EventId(1003, "CycleStopped"),
                ConversionLogPrefix + "Processing cycle execution stopped.");

            ReplicationCycleStoppedAction = LoggerMessage.Define<string, string>(
                LogLevel.Information,
                new EventId(1003, "CycleStopped"),
                ReplicationLogPrefix + "Processing cycle execution stopped.");

            ConversionCycleFailedAction = LoggerMessage.Define<string, string, string>(
                LogLevel.Error,
                new EventId(1004, "CycleFailed"),
                ConversionLogPrefix + "Processing cycle FAILED.");

            ReplicationCycleFailedAction = LoggerMessage.Define<string, string>(
                LogLevel.Error,
                new EventId(1004, "CycleFailed"),
                ReplicationLogPrefix + "Processing cycle FAILED.");

            // nameof ties the event name to the public method, so renaming the method also renames
            // the event that log sinks see. This template has no prefix, so its placeholders are
            // TaskId then RuleName.
            StartingForceConversionAction = LoggerMessage.Define<string, string>(
                LogLevel.Information,
                new EventId(id: 1005, nameof(StartingForceConversion)),
                "Starting of force conversion with '{TaskId}' task id and '{RuleName}' rule name.");

            ForceConversionTaskQueuedAction = LoggerMessage.Define<string, string, string>(
                LogLevel.Debug,
                new EventId(id: 1006, nameof(ForceConversionTaskQueued)),
                "Conversion task with '{TaskId}' task id, '{RuleName}' rule name and '{Database}' database is queued for processing in force mode.");

            // The non-generic Define is used because the text has no placeholders and no rule,
            // database or user, so the passed exception is the only detail recorded.
            ConversionForceCycleFailedAction = LoggerMessage.Define(
                LogLevel.Error,
                new EventId(1007, "ForceCycleFailed"),
                "Cannot process force mode asynchronously.");

            // The prefix adds DB and User ahead of Aml, for three strings in all, and the whole
            // AML text goes into the message, so its length sets the size of the log entry.
            StartReplicationTransactionAction = LoggerMessage.Define<string, string, string>(
                LogLevel.Information,
                new EventId(id: 1008, nameof(StartReplicationTransaction)),
                ReplicationLogPrefix + "Start processing transactions queue with aml: {Aml}.");

            // The failure detail arrives as an XML string inside the message rather than as an
            // Exception, so sinks show it inline and no stack trace is attached.
            ReplicationTransactionFailedAction = LoggerMessage.Define<string, string, string>(
                LogLevel.Error,
                new EventId(id: 1009, nameof(ReplicationTransactionFailed)),
                ReplicationLogPrefix + "Replication cycle finished with error: {Xml}.");
        }

        /// <summary>
        /// Every public method follows this pattern: it returns silently on a null logger, and
        /// otherwise it calls the cached delegate, which checks whether the level is enabled before
        /// formatting anything.
        /// </summary>
        public static void ConversionGetServerConnection(this ILogger logger, string rule, string db, string user)
        {
            // This guard lets callers pass an optional logger without checking it first, because
            // the delegate would otherwise call IsEnabled on a null reference.
            if (logger is null) return;

            // Null is passed for the exception because this event reports progress, not an error.
            ConversionGetServerConnectionAction(logger, rule, db, user, null);
        }

        public static void ReplicationGetServerConnection(this ILogger logger, string db, string user)
        {
            if (logger is null) return;

            ReplicationGetServerConnectionAction(logger, db, user, null);
        }

        public static void ConversionCycleStarted(this ILogger logger, string rule, string db, string user)
        {
            if (logger is null) return;

            ConversionCycleStartedAction(logger, rule, db, user, null);
        }

        public static void ReplicationCycleStarted(this ILogger logger, string db, string user)
        {
            if (logger is null) return;

            ReplicationCycleStartedAction(logger, db, user, null);
        }

        public static void ConversionCycleFinished(this ILogger logger, string rule, string db, string user)
        {
            if (logger is null) return;

            ConversionCycleFinishedAction(logger, rule, db, user, null);
        }

        public static void ReplicationCycleFinished(this ILogger logger, string db, string user)
        {
            if (logger is null) return;

            ReplicationCycleFinishedAction(logger, db, user, null);
        }

        public static void ConversionCycleStopped(this ILogger logger, string rule, string db, string user)
        {
            if (logger is null) return;

            ConversionCycleStoppedAction(logger, rule, db, user, null);
        }

        public static void ReplicationCycleStopped(this ILogger logger, string db, string user)
        {
            if (logger is null) return;

            ReplicationCycleStoppedAction(logger, db, user, null);
        }

        /// <summary>
        /// Unlike the other cycle methods, the failure variants forward the caught exception, so
        /// the sink records its type, message and stack trace alongside the formatted text.
        /// </summary>
        public static void ConversionCycleFailed(this ILogger logger, string rule, string db, string user, Exception ex)
        {
            if (logger is null) return;

            ConversionCycleFailedAction(logger, rule, db, user, ex);
        }

        public static void ReplicationCycleFailed(this ILogger logger, string db, string user, Exception ex)
        {
            if (logger is null) return;

            ReplicationCycleFailedAction(logger, db, user, ex);
        }

        public static void StartingForceConversion(this ILogger logger, string taskId, string ruleName)
        {
            if (logger is null) return;

            StartingForceConversionAction(logger, taskId, ruleName, null);
        }

        /// <summary>
        /// This message is logged at Debug level, so it is dropped unless Debug is enabled for the
        /// logger's category, and the arguments map to TaskId, RuleName and Database in that order.
        /// </summary>
        public static void ForceConversionTaskQueued(this ILogger logger, string taskId, string ruleName, string db)
        {
            if (logger is null) return;

            ForceConversionTaskQueuedAction(logger, taskId, ruleName, db, null);
        }

        public static void ConversionForceCycleFailed(this ILogger logger, Exception ex)
        {
            if (logger is null) return;

            ConversionForceCycleFailedAction(logger, ex);
        }
        
        /// <summary>
        /// The parameter order db, user, aml matches DB, User, Aml in the template, and swapping
        /// arguments would silently mislabel the values because binding is positional.
        /// </summary>
        public static void StartReplicationTransaction(this ILogger logger, string db, string user, string aml)
        {
            if (logger is null) return;

            StartReplicationTransactionAction(logger, db, user, aml, null);
        }

        public static void ReplicationTransactionFailed(this ILogger logger, string db, string user, string xml)
        {
            if (logger is null) return;

            ReplicationTransactionFailedAction(logger, db, user, xml, null);
        }
    }
}
