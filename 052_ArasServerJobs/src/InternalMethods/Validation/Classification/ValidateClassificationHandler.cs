/*
 * Mediator handler that rejects a scheduled job with a null or empty classification. It throws
 * InnovatorServerException with the "ScheduledJobFieldIsRequired" message looked up with argument
 * "Schedule".
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Jobs.InternalMethods.Validation.Classification;

internal sealed class ValidateClassificationHandler : IActionHandler<ValidateClassification>
{
    private readonly IErrorLookup _errorLookup;
    
    public ValidateClassificationHandler(IErrorLookup errorLookup)
    {
        _errorLookup = errorLookup;
    }
    
    public void Invoke(ValidateClassification action)
    {      
        if (string.IsNullOrEmpty(action.Classification))
        {
            throw new InnovatorServerException(_errorLookup.Lookup("ScheduledJobFieldIsRequired", "Schedule"));
        }
    }
}
