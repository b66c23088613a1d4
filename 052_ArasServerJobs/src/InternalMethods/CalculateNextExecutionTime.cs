/*
 * Computes when a scheduled job should next run and writes that moment into the response as two
 * integers. Main reads the job's id, timezone, classification and start date from the request
 * item. For repeating classifications it also reads the end date and interval. It then picks a
 * scheduler calculation by classification and passes in any last execution date. Schedule dates
 * are parsed through the action processor. When no date results, outDom is left untouched.
 */
using System;
using System.Globalization;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Jobs.InternalMethods.JobExecutionCalculation;
using Aras.Server.Jobs.InternalMethods.Models;
using Aras.Server.Jobs.InternalMethods.ScheduledJobsHelpers;
using Aras.Server.Jobs.InternalMethods.Validation.DateParser;
using Aras.Veracode;

namespace Aras.Server.Jobs.InternalMethods
{
    internal class CalculateNextExecutionTime : IInternalMethod
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IRecurringJobExecutionScheduler _recurringJobExequtionDateCalculator;
        private readonly IActionProcessor _actionProcessor;

        public CalculateNextExecutionTime(IErrorLookup errorLookup, IRecurringJobExecutionScheduler recurringJobExequtionDateCalculator,
            IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _recurringJobExequtionDateCalculator = recurringJobExequtionDateCalculator;
            _actionProcessor = actionProcessor;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var requestJobItem = inDom.GetNotNullRequestItem(_errorLookup);

            // Read before the job item is built; null when last_executed_on is missing or empty.
            var lastExecutionDate =
                GetLastExecutionParamValue(requestJobItem);

            var jobItem = new ScheduledJobItem(
                XmlElementParameterGetter.GetRequiredItemParameter(requestJobItem, "id"),
                XmlElementParameterGetter.GetRequiredItemParameter(requestJobItem, "timezone"),
                XmlElementParameterGetter.GetRequiredItemParameter(requestJobItem, "classification"),
                ParseDate(XmlElementParameterGetter.GetRequiredItemParameter(requestJobItem, "start_schedule_on"))
            );

            // This check ignores case, so "once" and "ONCE" also skip end_schedule_on and
            // schedule_every, but the switch below matches its labels exactly.
            if (!string.Equals(jobItem.Classification, "once", StringComparison.OrdinalIgnoreCase))
            {
                jobItem.EndScheduleOnString = requestJobItem.GetItemProperty("end_schedule_on");
                // Parsed with invariant formatting, so "7" gives 7, while "7.5" or a blank string
                // throws before any calculation runs.
                jobItem.ScheduleEvery = 
                    int.Parse(XmlElementParameterGetter.GetRequiredItemParameter(requestJobItem, "schedule_every"),
                        NumberFormatInfo.InvariantInfo);
            }

            DateTime? nextExecutionDate = null;
            // Labels are compared case-sensitively; any classification outside these five exact
            // strings leaves nextExecutionDate null.
            switch (jobItem.Classification)
            {
                case "Once":
                    nextExecutionDate = _recurringJobExequtionDateCalculator.CalculateNextOneTimeExecution(jobItem,
                        lastExecutionDate);
                    break;
                case "Daily":
                    nextExecutionDate = _recurringJobExequtionDateCalculator.CalculateNextDailyExecution(jobItem,
                        lastExecutionDate);
                    break;
                case "Weekly":
                    // Only weekly jobs read the days-of-week string, which is wrapped together
                    // with the base job item.
                    string weeklyDaysOfWeek =
                        XmlElementParameterGetter.GetRequiredItemParameter(requestJobItem, "weekly_days_of_week");
                    var recurrentWeeklyJobItem = new RecurringWeeklyJobItem(jobItem, weeklyDaysOfWeek);

                    nextExecutionDate =
                        _recurringJobExequtionDateCalculator.CalculateNextWeeklyExecution(recurrentWeeklyJobItem,
                            lastExecutionDate);
                    break;
                case "Monthly, Numbered Day":
                    // Parsed with invariant culture, so "15" becomes 15.
                    int monthlyOnDayNumber =
                        int.Parse(
                            XmlElementParameterGetter.GetRequiredItemParameter(requestJobItem,
                                "monthly_on_day_number"), NumberFormatInfo.InvariantInfo);

                    var recurrentMonthlyJobItem = new RecurringMonthlyNumberedOnDayJobItem(jobItem, monthlyOnDayNumber);

                    nextExecutionDate =
                        _recurringJobExequtionDateCalculator.CalculateNextMonthlyNumberedDayExecution(
                            recurrentMonthlyJobItem, lastExecutionDate);
                    break;
                case "Monthly, Relative Day":
                    // Both strings go to the wrapper unparsed.
                    string monthlyRelativeDayOfMonth = XmlElementParameterGetter.GetRequiredItemParameter(requestJobItem, "monthly_relative_day_of_month");
                    string monthlyRelativeDayOfWeek = XmlElementParameterGetter.GetRequiredItemParameter(requestJobItem, "monthly_relative_day_of_week");

                    var recurrentMonthlyRelativeDayJobItem = new RecurringMonthlyRelativeDayJobItem(jobItem, monthlyRelativeDayOfMonth, monthlyRelativeDayOfWeek);

                    nextExecutionDate =
                        _recurringJobExequtionDateCalculator
                        .CalculateNextMonthlyRelativeDayExecution(recurrentMonthlyRelativeDayJobItem, lastExecutionDate);
                    break;
            }

            // Null covers both a calculator finding no next run and an unmatched classification;
            // either way no result item is added.
            if (nextExecutionDate == null)
            {
                return;
            }

            // The patterns order the fields as year, month, day and as hour, minute, second, so a
            // time of 14:30:05 reads as 143005.
            int intExecutedDate =
                DateTimeFormatter.GetFormattedDateTimeInteger(nextExecutionDate.Value, "yyyyMMdd");
            int intExecutedTime =
                DateTimeFormatter.GetFormattedDateTimeInteger(nextExecutionDate.Value, "HHmmss");

            // The item carries the job id next to both integers, and a deep copy of it is imported
            // into the result node.
            var resultNode = outDom.GetResultNodeFromResponse();
            var itemNode = outDom.CreateElement("Item");

            itemNode.SetItemProperty("id", jobItem.Id);
            itemNode.SetItemProperty("executeOnDayInt", intExecutedDate.ToString(CultureInfo.InvariantCulture));
            itemNode.SetItemProperty("executeOnTimeInt", intExecutedTime.ToString(CultureInfo.InvariantCulture));

            resultNode.AppendChild(outDom.ImportNode(itemNode, true));
        }

        private DateTime? GetLastExecutionParamValue(XmlElement requestJobItem)
        {
            var lastExecutionDate = requestJobItem.GetItemProperty("last_executed_on");
            return !string.IsNullOrEmpty(lastExecutionDate) ? ParseDate(lastExecutionDate) : null;
        }

        /// <summary>
        /// Used for both start_schedule_on and last_executed_on despite the parameter name; parsing
        /// is dispatched as a ParseScheduledJobDate action.
        /// </summary>
        private DateTime ParseDate(string lastExecutedOn)
        {
            return _actionProcessor.Process(new ParseScheduledJobDate(lastExecutedOn));
        }
    }
}
