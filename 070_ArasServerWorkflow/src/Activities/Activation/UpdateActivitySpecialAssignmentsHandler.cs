/*
 * Resolves an activity's special-identity assignments against the process's source item. It
 * fetches those assignments first. If the list is not null, it looks up the special identities
 * once from the source item type id and item id, then updates each assignment with that same
 * result.
 */
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Identities;
using Aras.Server.Workflow.Abstractions.Internal.Identities;
using Aras.Mediator;

namespace Aras.Server.Workflow.Activities.Activation
{
  [ActionHandler]
  internal sealed class UpdateActivitySpecialAssignmentsHandler
    : IActionHandler<UpdateActivitySpecialAssignments>
  {
    private readonly IActionProcessor _actionProcessor;

    public UpdateActivitySpecialAssignmentsHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public void Invoke(UpdateActivitySpecialAssignments action)
    {
      var assignmentsWithSpecialIdentities = _actionProcessor.Process(
        new GetAssignmentsForSpecialIdentities(action.ActivityId));
      if (assignmentsWithSpecialIdentities != null)
      {
        var processSource = action.ProcessSource;
        // The lookup runs once, outside the loop, and every assignment shares its result; when the
        // list is null, neither the lookup nor any update happens.
        var specialIdentities = _actionProcessor.Process(
          new GetSpecialIdentitiesId(
            processSource.SourceItid,
            processSource.SourceItemId));
        foreach (var assign in assignmentsWithSpecialIdentities)
        {
          _actionProcessor.Process(
            new UpdateAssignmentForSpecialIdentity(assign, specialIdentities));
        }
      }
    }
  }
}
