/*
 * Validates the Every interval of a scheduled job for the four recurring classifications, while
 * any other classification skips the check entirely. For those four, the value must be present and
 * then parse as a positive integer, and each failure raises an InnovatorServerException with a
 * looked-up message.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Jobs.InternalMethods.Validation.Every;

[GenerateMediatorMetadata]
internal sealed class ValidateEveryHandler : IActionHandler<ValidateEvery>
{
    private readonly IErrorLookup _errorLookup;

    public ValidateEveryHandler(IErrorLookup errorLookup)
    {
        _errorLookup = errorLookup;
    }

    public void Invoke(ValidateEvery action)
    {
        if(action.Classification is not ("Daily" or "Weekly" or "Monthly, Numbered Day" or "Monthly, Relative Day"))
        {
            return;
        }
        
        // The presence check runs first, so an empty value reports the missing-field error rather
        // than the invalid-value one.
        ValidateRequiredFields(action);
        ValidateEveryValue(action);
    }

    private void ValidateRequiredFields(ValidateEvery action)
    {
        var everyInString = action.Every;

        if (string.IsNullOrEmpty(everyInString))
        {
            throw new InnovatorServerException(_errorLookup.Lookup("ScheduledJobFieldIsRequired", "Every"));    
        }
    }

    private void ValidateEveryValue(ValidateEvery action)
    {
        var everyInString = action.Every;

        // For example "3" passes, while "0" and "-2" fail the positive check and "1.5" fails
        // parsing.
        if (!int.TryParse(everyInString, out var every) || every <= 0)
        {
            throw new InnovatorServerException(_errorLookup.Lookup("InvalidEveryValue"));
        }
    }
}
