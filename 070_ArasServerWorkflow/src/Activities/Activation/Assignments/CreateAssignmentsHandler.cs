/*
 * Creates the assignments of an activity that is being activated, or escalates the activity when
 * the list is null. For a non-null list, each assignment gets a fresh XML item node carrying its
 * id. Variable and task value relationships are copied onto that node from the activity's
 * templates, and the node is then passed to the skip-item module. A SOAP fault in the result is
 * thrown. Only after every assignment has been through that loop does a second pass split the ones
 * marked ForAllMembers into per-member assignments.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments.Creation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Escalation;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Activities.Activation.Assignments
{
  [ActionHandler]
  internal sealed class CreateAssignmentsHandler
    : IActionHandler<CreateAssignments>
  {
    private readonly IActionProcessor _actionProcessor;
    private readonly ICacheItemType _cacheItemType;
    private readonly ISkipItemModule _skipItem;

    public CreateAssignmentsHandler(IActionProcessor actionProcessor, ICacheItemType cacheItemType, ISkipItemModule skipItem)
    {
      _actionProcessor = actionProcessor;
      _cacheItemType = cacheItemType;
      _skipItem = skipItem;
    }

    public void Invoke(CreateAssignments action)
    {
      CreateAssignments(action.WorkflowProcess, action.Activity, action.AssignmentsToCreate);
    }

    private void CreateAssignments(WorkflowProcess workflowProcess, WorkflowProcessActivity activityThatWeWantToActivate, IEnumerable<CreateAssignmentInfo> assignmentsToCreate)
    {
      // A null list is what GetAssignmentsToCreate returns when its query finds no rows, so with
      // nobody to assign the activity is escalated to a default identity instead.
      if (assignmentsToCreate == null)
      {
        // The target falls back from the activity's escalate-to, to its managed-by identity, to
        // the process owner, and then to the process creator.
        string defaultEscalateToId = _actionProcessor
          .Process(new GetEscalateToIdentityId(activityThatWeWantToActivate, workflowProcess));
        _actionProcessor
          .Process(new EscalateActivity(activityThatWeWantToActivate, workflowProcess, null, true, defaultEscalateToId, false, "100"));
      }
      else
      {
        // The assignments copied with the activity get the values of its tasks and variables now
        // that these are stored, as an assignment added to the activity gets them.
        foreach (var assignment in assignmentsToCreate)
        {
          // The assignment id is concatenated straight into the XML text, so the node names an
          // existing assignment; both copies below add their relationships to this node before it
          // is submitted.
          var assignmentNode = BaseXml.CreateNewXMLDocument("<Item type='Activity Assignment' id='" + assignment.Id + "'/>").DocumentElement;
          _actionProcessor.Process(new CopyRelationshipsFromTemplate(assignmentNode, activityThatWeWantToActivate.Id, _cacheItemType.GetItemType(CriteriaType.Name, "Activity Variable"), "Activity Variable Value", "variable"));
          _actionProcessor.Process(new CopyRelationshipsFromTemplate(assignmentNode, activityThatWeWantToActivate.Id, _cacheItemType.GetItemType(CriteriaType.Name, "Activity Task"), "Activity Task Value", "task"));
          var resultDom = BaseXml.CreateNewXMLDocument();
          // The node's whole owner document goes to SkipItem, and a fault written into resultDom
          // ends the loop with an exception, so later assignments in the list are not processed.
          _skipItem.SkipItem(assignmentNode.OwnerDocument, resultDom);
          if (Soap.HasAnyFault(resultDom))
            throw new InnovatorServerException(resultDom);
        }

        // The list is enumerated a second time here, so the sequence passed in must be able to
        // yield its items again.
        foreach (var assignToSplit in assignmentsToCreate.Where(p => p.ForAllMembers))
        {
          _actionProcessor.Process(
            new DivideAssignmentByMembers(activityThatWeWantToActivate.Id, assignToSplit));
        }
      }
    }
  }
}
