/*
 * For monthly relative-day scheduled jobs, requires both the day-of-month and the day-of-week
 * values to be non-empty, while other classifications pass untouched. The values are checked only
 * for presence, not for content.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Jobs.InternalMethods.Validation.MonthlyRelative;

[GenerateMediatorMetadata]
internal sealed class ValidateMonthlyRelativeHandler : IActionHandler<ValidateMonthlyRelative>
{
    private readonly IErrorLookup _errorLookup;
    
    public ValidateMonthlyRelativeHandler(IErrorLookup errorLookup)
    {
        _errorLookup = errorLookup;
    }

    public void Invoke(ValidateMonthlyRelative action)
    {
        if (action.Classification != "Monthly, Relative Day")
        {
            return;
        }

        ValidateRequiredFields(action);
    }

    private void ValidateRequiredFields(ValidateMonthlyRelative action)
    {
        // Day of month is checked before day of week, so when both are missing only the "On" field
        // is reported.
        if (string.IsNullOrEmpty(action.DayOfMonth))
        {
            throw new InnovatorServerException(_errorLookup.Lookup("ScheduledJobFieldIsRequired", "On"));    
        }

        if (string.IsNullOrEmpty(action.DayOfWeek))
        {
            throw new InnovatorServerException(_errorLookup.Lookup("ScheduledJobFieldIsRequired", "Day Of Week"));    
        }
    }
}
