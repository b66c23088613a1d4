/*
 * Validates the On Day Number of a monthly numbered-day scheduled job, while other classifications
 * skip the check. The value must be present and then parse as an integer from 1 to 31, and each
 * failure raises an InnovatorServerException carrying a looked-up message.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Jobs.InternalMethods.Validation.MonthlyOnDayNumber;

[GenerateMediatorMetadata]
internal sealed class ValidateMonthlyOnDayNumberHandler : IActionHandler<ValidateMonthlyOnDayNumber>
{
    private readonly IErrorLookup _errorLookup;
    
    public ValidateMonthlyOnDayNumberHandler(IErrorLookup errorLookup)
    {
        _errorLookup = errorLookup;
    }

    public void Invoke(ValidateMonthlyOnDayNumber action)
    {
        if (action.Classification != "Monthly, Numbered Day")
        {
            return;
        }
     
        // The presence check runs first, so an empty value yields the required-field error instead
        // of the invalid-value error.
        ValidateRequiredFields(action);
        ValidateOnDayNumberValue(action);
    }

    private void ValidateRequiredFields(ValidateMonthlyOnDayNumber action)
    {
        var onDayNumberInString = action.OnDayNumber;

        if (string.IsNullOrEmpty(onDayNumberInString))
        {
            throw new InnovatorServerException(_errorLookup.Lookup("ScheduledJobFieldIsRequired", "On Day Number"));    
        }
    }

    private void ValidateOnDayNumberValue(ValidateMonthlyOnDayNumber action)
    {
        var onDayNumberInString = action.OnDayNumber;

        // The bounds are inclusive: "1" and "31" pass, while "0", "32" or non-numeric text fail,
        // and the check does not depend on any particular month's length.
        if (!int.TryParse(onDayNumberInString, out var onDayNumber) || onDayNumber is < 1 or > 31)
        {
            throw new InnovatorServerException(_errorLookup.Lookup("InvalidOnDayNumberValue"));
        }
    }
}
