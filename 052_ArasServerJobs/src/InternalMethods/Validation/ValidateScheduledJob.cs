/*
 * Validates a scheduled job from the request by reading its properties and dispatching one
 * validation action per rule. The stored state decides the first check: an Activated job goes to
 * ValidateActivatedScheduledJobUpdate with its whole node, and any other must have a parseable
 * start time that is not in the past. Classification, every, monthly day number, monthly relative
 * and weekly checks follow, each given the classification. The weekly handler uses it to skip when
 * the rule does not apply. Last, the start date is parsed and passed to the end-date check. A
 * handler that throws stops all later checks.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Jobs.InternalMethods.Validation.Classification;
using Aras.Server.Jobs.InternalMethods.Validation.DateParser;
using Aras.Server.Jobs.InternalMethods.Validation.EndScheduleOn;
using Aras.Server.Jobs.InternalMethods.Validation.Every;
using Aras.Server.Jobs.InternalMethods.Validation.LifecycleStatesValidation;
using Aras.Server.Jobs.InternalMethods.Validation.MonthlyOnDayNumber;
using Aras.Server.Jobs.InternalMethods.Validation.MonthlyRelative;
using Aras.Server.Jobs.InternalMethods.Validation.StartScheduleOn;
using Aras.Server.Jobs.InternalMethods.Validation.Weekly;
using System;
using System.Xml;

namespace Aras.Server.Jobs.InternalMethods.Validation
{
    internal class ValidateScheduledJob : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;
        private readonly IErrorLookup _errorLookup;

        public ValidateScheduledJob(IActionProcessor actionProcessor, IErrorLookup errorLookup)
        {
            _actionProcessor = actionProcessor;
            _errorLookup = errorLookup;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            XmlElement itemNode = Soap.GetNotNullRequestItem(inDom, _errorLookup);

            // The state comes from the stored item, not from the request, so a client cannot set
            // it to skip the start-time check.
            string state = GetState(itemNode);
            string classification = GetProperty(itemNode, "classification");
            string startScheduledOn = GetProperty(itemNode, "start_schedule_on");
            string scheduleEvery = GetProperty(itemNode, "schedule_every");
            string monthOnDayNumber = GetProperty(itemNode, "monthly_on_day_number");
            string monthlyDayOfMonth = GetProperty(itemNode, "monthly_relative_day_of_month");
            string monthlyWeek = GetProperty(itemNode, "monthly_relative_day_of_week");
            string weeklyDaysOfValue = GetProperty(itemNode, "weekly_days_of_week");
            string endScheduledOn = GetProperty(itemNode, "end_schedule_on");
            string timezone = GetProperty(itemNode, "timezone");

            // For an Activated job the start-time check is skipped, so a start that has already
            // passed is not refused here.
            if (state == "Activated")
            {
                _actionProcessor.Process(
                    new ValidateActivatedScheduledJobUpdate(itemNode));
            }
            else
            {
                _actionProcessor.Process(
                    new ValidateStartScheduledOn(
                        startScheduledOn,
                        timezone));
            }

            _actionProcessor.Process(
                new ValidateClassification(classification));

            _actionProcessor.Process(
                new ValidateEvery(scheduleEvery, classification));

            _actionProcessor.Process(
                new ValidateMonthlyOnDayNumber(monthOnDayNumber, classification));

            _actionProcessor.Process(
                new ValidateMonthlyRelative(
                    monthlyDayOfMonth,
                    monthlyWeek,
                    classification));

            _actionProcessor.Process(
                new ValidateWeekly(
                    weeklyDaysOfValue,
                    classification));

            // For an Activated job this is the first time start_schedule_on is parsed, and no step
            // in this method maps a parse failure to a server error.
            DateTime startScheduledOnDate = _actionProcessor.Process(
                new ParseScheduledJobDate(
                    startScheduledOn));

            _actionProcessor.Process(
                new ValidateEndScheduledOn(endScheduledOn, startScheduledOnDate));
        }

        private string GetState(XmlElement item)
        {
            string id = GetProperty(item, "id");
            var result = _actionProcessor.Process(new GetScheduledJobItem(id));

            // A job not yet stored has no item, so it counts as Inactive and its start time is
            // checked.
            if (result.isEmpty())
            {
                return "Inactive";
            }

            return result.getProperty("state");
        }

        private static string GetProperty(XmlElement item, string propertyName)
            => AmlXml.GetItemProperty(item, propertyName);
    }
}
