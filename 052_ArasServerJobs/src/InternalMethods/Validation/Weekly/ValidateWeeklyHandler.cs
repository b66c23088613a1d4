/*
 * Applies only to the Weekly classification, and there requires weekly_days_of_week to be
 * non-empty. The error names the "On" field.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System;

namespace Aras.Server.Jobs.InternalMethods.Validation.Weekly
{
    internal sealed class ValidateWeeklyHandler : IActionHandler<ValidateWeekly>
    {
        private readonly IErrorLookup _errorLookup;

        public ValidateWeeklyHandler(IErrorLookup errorLookup)
        {
            _errorLookup = errorLookup;
        }

        public void Invoke(ValidateWeekly action)
        {
            // The comparison is exact and case-sensitive, so any other spelling skips the check.
            if (action.Classification != "Weekly")
            {
                return;
            }

            // Only presence is checked here, not which days are listed.
            if (String.IsNullOrEmpty(action.DaysOfWeek))
            {
                throw new InnovatorServerException(
                    _errorLookup.Lookup("ScheduledJobFieldIsRequired", "On"));
            }
        }
    }
}
