/*
 * Resolves the identity-names data set for a workflow email in two dispatches: it first asks the
 * processor which query action fits the event and the email, then runs that action to get the
 * rows.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities;

namespace Aras.Server.Workflow.Activities.Emails.Sending.DataAccess;

internal sealed class GetIdentityNamesDataSetHandler : IActionHandler<GetIdentityNamesDataSet, IInnovatorDataSet>
{
    private readonly IActionProcessor _actionProcessor;

    public GetIdentityNamesDataSetHandler(IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public IInnovatorDataSet Invoke(GetIdentityNamesDataSet action)
    {
        var resultAction = _actionProcessor.Process(new CreateGetDataSetAction(action.EventArgs, action.Email));
        // A null action means no query fits this event and target, so null passes through to the
        // caller instead of a data set.
        return resultAction == null ? null : _actionProcessor.Process(resultAction);
    }
}
