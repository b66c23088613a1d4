/*
 * Loads the assignments to create for an activity and then creates them. The create step runs
 * while the Workflow Manager identity is granted.
 */
using Aras.Server.Core;
using Aras.Server.Security;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Activities.Activation
{
  [ActionHandler]
  internal sealed class GetAndCreateAssignmentsHandler
    : IActionHandler<GetAndCreateAssignments>
  {
    private readonly IActionProcessor _actionProcessor;
    private readonly ISecurityPermissions _secPermissions;

    public GetAndCreateAssignmentsHandler(IActionProcessor actionProcessor, ISecurityPermissions secPermissions)
    {
      _actionProcessor = actionProcessor;
      _secPermissions = secPermissions;
    }

    public void Invoke(GetAndCreateAssignments action)
    {
      var assignmentsToCreate = _actionProcessor.Process(new GetAssignmentsToCreate(action.Activity.Id));
      var wfgIdentity = Identity.GetByName("Workflow Manager");
      // The grant is a disposable scope, so it covers only the create step, including escalation
      // when the list is null, and it ends even if that step throws; the read above runs without
      // it.
      using (_secPermissions.GrantIdentity(wfgIdentity))
      {
        _actionProcessor.Process(
          new CreateAssignments(action.Process, action.Activity, assignmentsToCreate));
      }
    }
  }
}
