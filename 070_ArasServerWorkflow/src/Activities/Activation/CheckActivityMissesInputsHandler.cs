/*
 * Reports whether an activity still misses inputs; only activities set to wait for all inputs can,
 * and for them the answer comes from checking for an input path that has not executed.
 */
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.InputsValidation;

namespace Aras.Server.Workflow.Activities.Activation
{
    internal sealed class CheckActivityMissesInputsHandler : IActionHandler<CheckActivityMissesInputs, bool>
    {
        private readonly IActionProcessor _actionProcessor;

        public CheckActivityMissesInputsHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public bool Invoke(CheckActivityMissesInputs action)
        {
            // The && short-circuits, so the path check runs only when WaitForAllInputs is true;
            // otherwise the result is false without touching the paths.
            return action.Activity.WaitForAllInputs
                && _actionProcessor.Process(new CheckActivityHasNotExecutedInputPath(action.Activity.Id));
        }
    }
}
