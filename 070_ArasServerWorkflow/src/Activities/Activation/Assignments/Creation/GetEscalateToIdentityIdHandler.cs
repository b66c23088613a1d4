/*
 * Picks the identity an activity escalates to. It takes the first non-empty value among the
 * activity's escalate-to, its managed-by identity and the process owner. If all three are empty,
 * it falls back to the creator, found through the special identities of this workflow process
 * item.
 */
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments.Creation;
using Aras.Server.Workflow.Abstractions.Internal.Identities;
using Aras.Mediator;

namespace Aras.Server.Workflow.Activities.Activation.Assignments.Creation
{
  [ActionHandler]
  internal sealed class GetEscalateToIdentityIdHandler
    : IActionHandler<GetEscalateToIdentityId, string>
  {
    private readonly ICacheItemType _cacheItemType;
    private readonly IActionProcessor _actionProcessor;

    public GetEscalateToIdentityIdHandler(ICacheItemType cacheItemType, IActionProcessor actionProcessor)
    {
      _cacheItemType = cacheItemType;
      _actionProcessor = actionProcessor;
    }

    public string Invoke(GetEscalateToIdentityId action)
    {
      WorkflowProcessActivity activity = action.Activity;
      WorkflowProcess workflowProcess = action.WorkflowProcess;
      if (!string.IsNullOrEmpty(activity.EscalateTo))
        return activity.EscalateTo;
      if (!string.IsNullOrEmpty(activity.ManagedById))
        return activity.ManagedById;
      if (!string.IsNullOrEmpty(workflowProcess.ProcessOwner))
        return workflowProcess.ProcessOwner;
      // The item type is looked up by name so that its id, together with the process id, can
      // address this process's special identities; Creator is returned without a further check.
      var workflowPT = _cacheItemType.GetItemType(CriteriaType.Name, "Workflow Process");
      var specialIdentities = _actionProcessor.Process(
        new GetSpecialIdentitiesId(
          workflowPT.Id, workflowProcess.Id));
      return specialIdentities.Creator;
    }
  }
}
