/*
 * Blocks changes to the schedule-defining properties of an activated scheduled job. It reads the
 * job id from the incoming AML item and loads the stored job through GetScheduledJobItem. It then
 * compares each listed property's stored value with the submitted one and rejects the update at
 * the first difference.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Jobs.InternalMethods.Validation.LifecycleStatesValidation;

[GenerateMediatorMetadata]
internal sealed class ValidateActivatedScheduledJobUpdateHandler : IActionHandler<ValidateActivatedScheduledJobUpdate>
{
    private readonly IActionProcessor _actionProcessor;
    private readonly IErrorLookup _errorLookup;

    /// <summary>
    /// These properties must stay unchanged, and their order decides which property is named when
    /// several differ.
    /// </summary>
    private readonly List<string> _propertiesToValidate = new()
    {
        "name",
        "classification",
        "timezone",
        "start_schedule_on",
        "schedule_every",
        "monthly_on_day_number",
        "monthly_relative_day_of_month",
        "monthly_relative_day_of_week",
        "weekly_days_of_week"
    };

    public ValidateActivatedScheduledJobUpdateHandler(IActionProcessor actionProcessor, IErrorLookup errorLookup)
    {
        _actionProcessor = actionProcessor;
        _errorLookup = errorLookup;
    }

    public void Invoke(ValidateActivatedScheduledJobUpdate action)
    {
        var jobId = XmlElementParameterGetter.GetRequiredItemParameter(action.UpdatedScheduledJobItem, "id");
        var existingItem = _actionProcessor.Process(new GetScheduledJobItem(jobId));

        foreach(var property in _propertiesToValidate)
        {
            var oldValue = existingItem.getProperty(property);
            var newValue = AmlXml.GetItemProperty(action.UpdatedScheduledJobItem, property);

            // Any inequality between the stored and submitted values throws, naming the property
            // in the error message.
            if(oldValue != newValue)
            {
                throw new InnovatorServerException(_errorLookup.Lookup("ActivatedScheduledJobUpdate", property));
            }
        }
    }
}
