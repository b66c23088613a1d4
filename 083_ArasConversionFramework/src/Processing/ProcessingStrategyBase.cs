/*
 * Builds and runs the queries that pick conversion tasks for processing. Task selection is raw SQL
 * over the task, rule and task event handler tables, placed in the where attribute of an AML get.
 * Each time condition compares stored times against the provider's current UTC time. Subclasses
 * narrow both queries by overriding GetAdditionalWhereQuery; GetAvailableTaskCount and
 * GetConversionTaskForProcess are the entry points the task processor calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Aras.ConversionFramework.Models;
using Aras.IOM;
using Aras.Server.DateTimeUtils;
using Microsoft.Extensions.Logging;

namespace Aras.ConversionFramework.Processing
{
    internal class ProcessingStrategyBase
    {
        private readonly Innovator _innovator;
        private readonly IDateTimeProvider _dateTimeProvider;

        public ProcessingStrategyBase(IServerConnection serverConnection, IDateTimeProvider dateTimeProvider)
        {
            this._innovator = new Innovator(serverConnection);
            this._dateTimeProvider = dateTimeProvider;
        }

        protected virtual string GetConversionTaskForProcessQuery()
        {
            var additionalWhereQuery = GetAdditionalWhereQuery();
            // A task is selected when any of the four state conditions holds for one of its event
            // handlers. DISTINCT collapses tasks matched through several handlers, and a non-empty
            // subclass filter is ANDed onto the whole set.
            return $@"SELECT distinct ctask.id FROM CONVERSIONTASK ctask
				INNER JOIN CONVERSIONRULE crule ON crule.ID = ctask.RULE_ID
				INNER JOIN CONVERSIONTASKEVENTHANDLER ceventhandler ON ceventhandler.SOURCE_ID = ctask.id
				WHERE 
					(
						({GetNotStartedQuery()}
						)
						OR
						( {GetInProgressQuery()}
						)
						OR
						( {GetFailedQuery()}
						)
						OR
						( {GetCutOffQuery()}
						)
					) {(string.IsNullOrEmpty(additionalWhereQuery) ? string.Empty : $@" 
					AND 
					({additionalWhereQuery}
					)")}";
        }

        private static string ConvertDotNetDateToSqlDate(DateTime dt)
        {
            // Produces the ISO 8601 form yyyy-MM-ddTHH:mm:ss.fff with invariant digits, which SQL
            // Server style 126 in CONVERT reads back as a DATETIME.
            string s = string.Format(
        CultureInfo.InvariantCulture,
        "{0:D4}-{1:D2}-{2:D2}T{3:D2}:{4:D2}:{5:D2}.{6:D3}",
        dt.Year,
        dt.Month,
        dt.Day,
        dt.Hour,
        dt.Minute,
        dt.Second,
        dt.Millisecond);
            return "CONVERT(DATETIME, '" + s + "', 126)";
        }

        protected virtual string GetNotStartedQuery()
        {
            return @" ctask.STATUS = 'NotStarted' ";
        }

        protected virtual string GetInProgressQuery()
        {
            // Parsed as either a task InProgress with a succeeded OnConvert handler, or any
            // handler still InProgress whose FINISHED_ON plus the rule's TIMEOUT in minutes is
            // already past. &lt; is written for the less-than sign because the text ends up inside
            // an XML attribute.
            return $@" ctask.STATUS = 'InProgress'
						AND
						ceventhandler.EVENT_TYPE = 'OnConvert'
						AND
						ceventhandler.STATUS = 'Succeeded' 
						OR
						(
							ceventhandler.STATUS = 'InProgress' 
							AND 
							DATEADD(MINUTE, crule.TIMEOUT, ceventhandler.FINISHED_ON) &lt; {ConvertDotNetDateToSqlDate(_dateTimeProvider.GetUtcNow())} 
						) ";
        }

        protected virtual string GetFailedQuery()
        {
            // A failed task is selected again once its failed handler's FINISHED_ON plus the
            // rule's DELAY in minutes lies before now.
            return $@" ctask.STATUS = 'Failed'
							AND
							ceventhandler.STATUS = 'Failed'
							AND 
							DATEADD(MINUTE, crule.DELAY, ceventhandler.FINISHED_ON) &lt; {ConvertDotNetDateToSqlDate(_dateTimeProvider.GetUtcNow())} ";
        }

        protected virtual string GetCutOffQuery()
        {
          // Picks InProgress or Failed tasks whose InProgress or Failed handler started more than
          // the rule's CUTOFF in hours ago.
          return $@"(
								ctask.STATUS = 'InProgress'
								OR
								ctask.STATUS = 'Failed'
							)
							AND 
							(
								ceventhandler.STATUS = 'InProgress' 
								OR
								ceventhandler.STATUS = 'Failed' 
							)
							AND
							DATEADD(HOUR, crule.CUTOFF, ceventhandler.STARTED_ON) &lt; {ConvertDotNetDateToSqlDate(_dateTimeProvider.GetUtcNow())} ";
        }

        protected virtual string GetAdditionalWhereQuery()
        {
            return string.Empty;
        }

        protected virtual string GetConversionTaskForProcessAML(int count)
        {
            // {{0}} survives interpolation as {0}, which string.Format then fills with count, so
            // the page size equals the number of tasks asked for. Only unlocked tasks come back,
            // oldest first, with their rule, converter type, file types and relationships.
            var aml =
              $@"
			<AML>
				<Item type=""ConversionTask"" action=""get"" orderBy=""created_on"" page=""1"" pagesize=""{{0}}"" returnMode=""itemsOnly"" where=""CONVERSIONTASK.ID in ({GetConversionTaskForProcessQuery()})"">
					<locked_by_id condition=""is null""></locked_by_id>
					<rule_id>
						<Item type=""ConversionRule"" action=""get"" select=""cutoff,delay,timeout,converter_type"">
							<converter_type>
								<Item type=""ConverterType"" action=""get"" select=""name"" />
							</converter_type>
							<Relationships>
								<Item type=""ConversionRuleFileType"" action=""get"" select=""name, id, options, related_id""/>
							</Relationships>
						</Item>
					</rule_id>
					<Relationships>
						<Item type=""ConversionTaskEventHandler"" action=""get""/>
						<Item type=""ConversionTaskDependency"" action=""get""/>
						<Item type=""ConversionTaskResult"" action=""get""/>
					</Relationships>
				</Item>
			</AML>";
            return string.Format(CultureInfo.InvariantCulture, aml, count);
        }

        internal virtual IEnumerable<ConversionTask> GetConversionTaskForProcess(int count, ILogger logger = null)
        {
            // The AML runs only when enumeration starts, and each item is wrapped in a
            // ConversionTask that carries the logger.
            var result = ApplyAml(GetConversionTaskForProcessAML(count));
            for (int taskIndex = 0; taskIndex < result.getItemCount(); taskIndex++)
                yield return new ConversionTask(logger) { Item = result.getItemByIndex(taskIndex) };
        }

        protected virtual string GetAvailableTaskCountQuery()
        {
            var additionalWhereQuery = GetAdditionalWhereQuery();

            // Matches tasks already InProgress that have an OnConvert handler not yet started, or
            // a handler InProgress whose timeout has not run out, under the same subclass filter.
            return $@"SELECT distinct ctask.id FROM CONVERSIONTASK ctask
				INNER JOIN CONVERSIONRULE crule ON crule.ID = ctask.RULE_ID
				INNER JOIN CONVERSIONTASKEVENTHANDLER ceventhandler ON ceventhandler.SOURCE_ID = ctask.id
				WHERE 
					(
						({GetInProcInProgressQuery()}
						)
						AND
						( {GetInProcOnConvertQuery()}
						)
					) {(string.IsNullOrEmpty(additionalWhereQuery) ? string.Empty : $@" 
					AND 
					({additionalWhereQuery}
					)")}";
        }

        protected virtual string GetAvailableTaskCountAML()
        {
            var aml =
              $@"
			<AML>
				<Item type=""ConversionTask"" action=""get"" where=""CONVERSIONTASK.ID in ({GetAvailableTaskCountQuery()})""></Item>
			</AML>";

            return aml;
        }

        internal virtual int GetAvailableTaskCount(int requestedCount)
        {
            var result = ApplyAml(GetAvailableTaskCountAML());
            // Returns the free slots left. For example, requestedCount 10 with 4 matching tasks
            // returns 6, and more matches than requested gives a negative number.
            return requestedCount - result.getItemCount();
        }

        protected virtual string GetInProcInProgressQuery()
        {
            return @" ctask.STATUS = 'InProgress' ";
        }

        protected virtual string GetInProcOnConvertQuery()
        {
            // This string is not interpolated, so the time is inserted with Replace. &gt; is the
            // escaped greater-than sign for the XML attribute.
            return @" ceventhandler.[EVENT_TYPE] = 'OnConvert' 
						AND
						ceventhandler.STATUS = 'NotStarted' 
						OR
						(
							ceventhandler.STATUS = 'InProgress' 
							AND 
							DATEADD(MINUTE, crule.TIMEOUT, ceventhandler.FINISHED_ON) &gt; {0} 
						) ".Replace("{0}", ConvertDotNetDateToSqlDate(_dateTimeProvider.GetUtcNow()));
        }

        private Item ApplyAml(string aml)
        {
            var result = _innovator.applyAML(aml);
            // A get that finds nothing comes back as an error item for which isEmpty is true, so
            // that case returns normally with no items.
            if (result.isError() && !result.isEmpty())
            {
                throw new InvalidOperationException(result.getErrorString());
            }

            return result;
        }
    }
}
