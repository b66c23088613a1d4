/*
 * Checks that a scheduled job's optional end date, when given, parses and falls strictly after its
 * start date. Parsing goes through the action processor as a ParseScheduledJobDate action, and a
 * format failure or an out-of-order date surfaces as an InnovatorServerException with a looked-up
 * message.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Jobs.InternalMethods.Validation.DateParser;
using System;

namespace Aras.Server.Jobs.InternalMethods.Validation.EndScheduleOn;

[GenerateMediatorMetadata]
internal sealed class ValidateEndScheduledOnHandler : IActionHandler<ValidateEndScheduledOn>
{
    private readonly IErrorLookup _errorLookup;
    private readonly IActionProcessor _actionProcessor;
    
    public ValidateEndScheduledOnHandler(IErrorLookup errorLookup, IActionProcessor actionProcessor)
    {
        _errorLookup = errorLookup;
        _actionProcessor = actionProcessor;
    }
    
    public void Invoke(ValidateEndScheduledOn action)
    {
        // A missing end date is allowed, so null or empty skips both the parsing and the
        // comparison.
        if(string.IsNullOrEmpty(action.EndScheduleOnString)) 
        {
            return;
        }

        var endScheduleOn = ParseEndScheduleOn(action.EndScheduleOnString);
        
        // Equal dates are rejected too; only an end that is strictly later than the start passes.
        if (endScheduleOn <= action.StartScheduleOn)
        {
            throw new InnovatorServerException(_errorLookup.Lookup("EndScheduleOnMustBeGreaterStartScheduleOn"));    
        }
    }

    private DateTime ParseEndScheduleOn(string endScheduleOnString)
    {
        try
        {
            // Only a FormatException from the parse becomes a user-facing error here; any other
            // exception propagates unchanged.
            return _actionProcessor.Process(new ParseScheduledJobDate(endScheduleOnString));    
        }
        catch(System.FormatException)
        {
            throw new InnovatorServerException(_errorLookup.Lookup("InvalidStartScheduleOnValue", "End Schedule On"));    
        }
    }
}
