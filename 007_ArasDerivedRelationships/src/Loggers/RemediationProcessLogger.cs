/*
 * Writes Information entries that report how many derived-relationship records a remediation run
 * added or removed. Both public methods share one path: a positive count is always logged, while a
 * zero or negative count is logged only when the dr_RemediationLoggingLevel variable reads
 * verbose, ignoring case.
 */
using System;
using Microsoft.Extensions.Logging;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.DerivedRelationships.Loggers
{
    internal class RemediationProcessLogger
    {
        /// <summary>
        /// Placeholder 0 takes the count, and 1 takes either automatic plus a space or an empty
        /// string; e.g. 3 with auto remediation gives 3 Universal Derived Relationships were added
        /// by automatic remediation process.
        /// </summary>
        private const string AddedUnidrsLogMessage = "{0} Universal Derived Relationships were added by {1}remediation process";
        private const string RemovedUnidrsLogMessage = "{0} Universal Derived Relationships were removed by {1}remediation process";

        private readonly ILoggerFactory _loggerFactory;
        private readonly IInnovatorVariables _variables;

        internal RemediationProcessLogger(ILoggerFactory loggerFactory, IInnovatorVariables variables)
        {
            _loggerFactory = loggerFactory;
            _variables = variables;
        }

        internal void LogAddedUnidrRecordsByRemediation(int count, bool isAutoRemediation)
        {
            LogInformationMessage(count, AddedUnidrsLogMessage, isAutoRemediation);
        }

        internal void LogRemovedUnidrRecordsByRemediation(int count, bool isAutoRemediation)
        {
            LogInformationMessage(count, RemovedUnidrsLogMessage, isAutoRemediation);
        }

        private void LogInformationMessage(int count, string message, bool isAutoRemediation)
        {
            // A new logger is created from the factory on each call, so the class keeps no logger
            // state.
            var logger = _loggerFactory.CreateLogger<RemediationProcessLogger>();

            if (count > 0)
            {
                LogInfo(logger, message, count, isAutoRemediation);
            }
            else if (IsAddToLogRemediationWithNoChanges())
            {
                LogInfo(logger, message, count, isAutoRemediation);
            }
        }

        private static void LogInfo(ILogger logger, string message, int count, bool isAutoRemediation)
        {
            logger.LogInformation(
                message,
                count,
                isAutoRemediation ? "automatic " : string.Empty);
        }

        private bool IsAddToLogRemediationWithNoChanges()
        {
            // The lookup passes error as its second argument, and any value other than verbose,
            // compared ignoring case, keeps zero-count runs out of the log.
            return string.Equals(
                    _variables.GetVariableValue("dr_RemediationLoggingLevel", "error"),
                    "verbose",
                    StringComparison.OrdinalIgnoreCase);
        }
    }
}
