/*
 * Formats synchronization graph state into multi-line debug text and writes each dump as one Debug
 * entry through a logger created from the injected factory. Each public method first checks
 * whether Debug is enabled and returns at once if not, so when debug logging is off no string is
 * built and no argument is validated. The working-set dump is a semicolon-delimited table with one
 * row per node. Its cells come from the two private helpers, which write brace-wrapped,
 * comma-separated lists, each followed by the delimiter.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;
using Aras.DerivedRelationships.Synchronization;
using Aras.DerivedRelationships.Synchronization.Entities;

namespace Aras.DerivedRelationships.Loggers
{
    internal class QrgLogger : IQrgLogger
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Separates table cells; every cell the helpers write ends with it, while the final
        /// RecalculationMode cell has none.
        /// </summary>
        private const string ColumnDelimiter = ";";

        internal QrgLogger(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger<QrgLogger>();
        }

        public void LogWorkingSet(QrgWorkingSet qrgWorkingSet, string comment)
        {
            // Because this check comes first, a null working set throws only while Debug logging
            // is enabled.
            if (!_logger.IsEnabled(LogLevel.Debug))
            {
                return;
            }

            var currentLog = new StringBuilder();

            currentLog.AppendLine(comment);
            currentLog.AppendLine("Working Set");

            // The header row names the seven columns in the order the loop below writes them for
            // each node.
            currentLog.AppendFormat(
                CultureInfo.InvariantCulture,
                "Qual_Item{0}orig_root_set{0}new_root_set{0}predecessors{0}successors{0}orig_succs{0}RecalculationMode",
                ColumnDelimiter);
            currentLog.AppendLine();

            if (qrgWorkingSet == null)
            {
                throw new ArgumentException($"{nameof(qrgWorkingSet)} shouldn't be null");
            }

            foreach (var qrgNode in qrgWorkingSet.GetAllNodes())
            {
                // A row looks like (q1, i1);{r1, r2};{};{(q2, i2)};NULL;{};Mode, with NULL where a
                // predecessor or successor collection is null.
                currentLog.AppendFormat(
                    CultureInfo.InvariantCulture,
                    "({0}, {1}){2}",
                    qrgNode.QualifiedItem.QueryItemId,
                    qrgNode.QualifiedItem.ItemId,
                    ColumnDelimiter);

                LogRootSet(qrgNode.OriginalRootSetIds.ToList(), currentLog);
                LogRootSet(qrgNode.NewRootSetIds.ToList(), currentLog);
                LogSuccesorsPredecessors(qrgNode.Predecessors, currentLog);
                LogSuccesorsPredecessors(qrgNode.Successors, currentLog);
                LogSuccesorsPredecessors(qrgNode.OriginalSuccessors, currentLog);
                currentLog.Append(qrgNode.RecalculationInfo.RecalculationMode);
                
                currentLog.AppendLine();
            }

            _logger.LogDebug(currentLog.ToString());
        }

        public void LogNodesToProcessQueue(
                System.Collections.Generic.IEnumerable<QrgNode> nodesToProcessQueue,
                string comment)
        {
            if (!_logger.IsEnabled(LogLevel.Debug))
            {
                return;
            }

            var currentLog = new StringBuilder();

            currentLog.AppendLine(comment);

            currentLog.Append("Node to Process Queue:");
            // Items follow the colon with no space and are joined by a comma and a space, so A, B,
            // C gives Node to Process Queue:A, B, C; a null queue leaves only the heading.
            var index = 0;
            if (nodesToProcessQueue != null)
            {
                foreach (var qrgNode in nodesToProcessQueue)
                {
                    currentLog.Append(qrgNode.QualifiedItem.ItemId);
                    // The separator is skipped only after the last item, which is found by
                    // comparing the running index with the sequence count.
                    if (index != nodesToProcessQueue.Count() - 1)
                    {
                        currentLog.Append(", ");
                    }

                    index++;
                }
            }

            _logger.LogDebug(currentLog.ToString());
        }

        public void LogQrgNodes(
                System.Collections.Generic.IEnumerable<QrgNode> qrgNodes,
                string comment)
        {
            if (!_logger.IsEnabled(LogLevel.Debug))
            {
                return;
            }

            var currentLog = new StringBuilder();

            currentLog.AppendLine(comment);

            // Unlike the queue method, this one rejects a null collection, but only after the
            // Debug check has passed.
            if (qrgNodes == null)
            {
                throw new ArgumentException($"{nameof(qrgNodes)} shouldn't be null");
            }

            currentLog.Append("CurrentNode(s): ");
            // An empty collection prints EMPTY; otherwise the pairs are joined with a semicolon
            // and a space, e.g. (q1, i1); (q2, i2).
            if (qrgNodes.Any())
            {
                var qrgNodeStrings = new System.Collections.Generic.List<string>(qrgNodes.Count());
                foreach (var qrgNode in qrgNodes)
                {
                    var logString = string.Format(
                        CultureInfo.InvariantCulture,
                        "({0}, {1})", 
                        qrgNode.QualifiedItem.QueryItemId, 
                        qrgNode.QualifiedItem.ItemId);
                    qrgNodeStrings.Add(logString);
                }

                var message = string.Join("; ", qrgNodeStrings.ToArray());

                currentLog.Append(message);
            }
            else
            {
                currentLog.Append("EMPTY");
            }

            _logger.LogDebug(currentLog.ToString());
        }

        /// <summary>
        /// Writes one cell: null gives NULL;, an empty collection gives {};, and two items give
        /// {(q1, i1), (q2, i2)};.
        /// </summary>
        private static void LogSuccesorsPredecessors(System.Collections.Generic.IEnumerable<QualifiedItem> qualifiedItems, StringBuilder currentLog)
        {
            if (qualifiedItems == null)
            {
                currentLog.Append("NULL" + ColumnDelimiter);
                return;
            }

            var count = 0;
            currentLog.Append('{');
            // Materialized once so that the Count used to spot the last item matches the items
            // enumerated.
            var qualifedItemList = qualifiedItems.ToList();

            foreach (var qualifiedItem in qualifedItemList)
            {
                currentLog.AppendFormat(
                    CultureInfo.InvariantCulture,
                    "({0}, {1})",
                    qualifiedItem.QueryItemId,
                    qualifiedItem.ItemId);
                if (count != qualifedItemList.Count - 1)
                {
                    currentLog.Append(", ");
                }

                count++;
            }

            currentLog.Append("}" + ColumnDelimiter);
        }

        /// <summary>
        /// Writes one cell of plain ids, e.g. {r1, r2}; or {}; for an empty list; unlike the
        /// predecessor helper, it has no null case.
        /// </summary>
        private static void LogRootSet(System.Collections.Generic.List<string> rootSetIds, StringBuilder currentLog)
        {
            currentLog.Append('{');

            var count = 0;
            foreach (var rootSetId in rootSetIds)
            {
                currentLog.Append(rootSetId);
                if (count != rootSetIds.Count - 1)
                {
                    currentLog.Append(", ");
                }

                count++;
            }

            currentLog.Append("}" + ColumnDelimiter);
        }
    }
}
