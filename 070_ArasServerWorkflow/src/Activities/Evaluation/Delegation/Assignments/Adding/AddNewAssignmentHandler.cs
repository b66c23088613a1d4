/*
 * Adds assignments when an activity assignment is delegated. It reads the voting weight and
 * required flag of the original assignment and gives the new assignments those values. When the
 * assignee is not an alias, one assignment is created per identity membership of the assignee. One
 * assignment is always created for the delegate, and that one is returned.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Workflow;

using SvrCoreAbstractionsInternal = Aras.Server.Core.Abstractions.Internal;
using WorkflowAbstractionsInternal = Aras.Server.Workflow.Abstractions.Internal;
using EvaluationDelegation = Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments.Adding
{
  internal sealed class AddNewAssignmentHandler : IActionHandler<EvaluationDelegation.Assignments.Adding.AddNewAssignment, ActivityAssignment>
  {
    private readonly ICacheIdentity _cacheIdentity;
    private readonly IActionProcessor _actionProcessor;
    
    public AddNewAssignmentHandler(ICacheIdentity cacheIdentity, IActionProcessor actionProcessor)
    {
      _cacheIdentity = cacheIdentity;
      _actionProcessor = actionProcessor;
    }

    public ActivityAssignment Invoke(EvaluationDelegation.Assignments.Adding.AddNewAssignment action)
    {
      (object votingWeight, bool isRequired) = _actionProcessor.Process(new EvaluationDelegation.Assignments.Adding.Getting.GetNewAssignmentInfo(action.Assignment.Id));

      // For an alias assignee only the delegate gets an assignment. Otherwise each related_id from
      // the assignee's memberships gets one first.
      if (!_cacheIdentity.GetIdentityInfo(CriteriaType.Id, action.AssigneeId, true).IsAlias)
      {
        foreach (string identityId in _actionProcessor.Process(new EvaluationDelegation.Assignments.Adding.Identities.GetIdentityMemberships(action.AssigneeId)))
          AddNewAssignment(action.Activity.Id, identityId, votingWeight, isRequired);
      }
      return AddNewAssignment(action.Activity.Id, action.DelegateTo, votingWeight, isRequired);
    }

    private ActivityAssignment AddNewAssignment(string activityId, string identityId, object votingWeight, bool isRequired)
    {
      // A null voting weight is passed on as null, and any other value is passed as its string
      // form.
      return _actionProcessor.Process(new WorkflowAbstractionsInternal.Assignments.AddActivityAssignment(activityId, identityId, null, votingWeight?.ToString(), isRequired, "0"));
    }
  }
}
