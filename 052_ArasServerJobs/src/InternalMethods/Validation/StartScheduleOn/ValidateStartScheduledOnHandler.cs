/*
 * Rejects a start_schedule_on value that cannot be parsed, or one that lies before the current
 * time. The check reads the value in the job's timezone and converts it to UTC before comparing.
 * Each case raises its own server error.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Jobs.InternalMethods.ScheduledJobsHelpers;
using Aras.Server.Jobs.InternalMethods.Validation.DateParser;
using System;

namespace Aras.Server.Jobs.InternalMethods.Validation.StartScheduleOn
{
    internal sealed class ValidateStartScheduledOnHandler : IActionHandler<ValidateStartScheduledOn>
    {
        private readonly IErrorLookup _errorLookup;
        private readonly IActionProcessor _actionProcessor;

        public ValidateStartScheduledOnHandler(IErrorLookup errorLookup, IActionProcessor actionProcessor)
        {
            _errorLookup = errorLookup;
            _actionProcessor = actionProcessor;
        }

        public void Invoke(ValidateStartScheduledOn action)
        {
            DateTime startScheduledOnDate;

            try
            {
                startScheduledOnDate = _actionProcessor.Process(
                    new ParseScheduledJobDate(
                        action.InputDate));
            }
            catch (FormatException)
            {
                throw new InnovatorServerException(
                    _errorLookup.Lookup("InvalidStartScheduleOnValue", "Start Schedule On"));
            }

            // Both sides are compared in UTC, and the comparison is strict, so a start equal to
            // the current instant passes and only an earlier one fails.
            if (DateTimeFormatter.ConvertDateTimeToUtcWithTimezone(startScheduledOnDate, action.TimeZone) < DateTime.UtcNow)
            {
                throw new InnovatorServerException(
                    _errorLookup.Lookup("StartScheduleOnMustBeGreaterCurrentTime"));
            }
        }
    }
}
