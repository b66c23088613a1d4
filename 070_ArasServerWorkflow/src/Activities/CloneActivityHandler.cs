/*
 * Clones an activity into a given workflow process by building one edit request for that process
 * and submitting it once. A new Workflow Process Activity relationship with its related Activity
 * is created inside the request. The original activity's fields, relationships, assignments and
 * emails are copied into that new Activity node, and the original is marked as cloned to the new
 * id. A fault in the shared response document ends with an exception; otherwise the clone is read
 * back by its id.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning;
using System.Xml;

namespace Aras.Server.Workflow.Activities;

internal sealed class CloneActivityHandler : IActionHandler<CloneActivity, WorkflowProcessActivity>
{
  private readonly IItemTypeModule _itemTypeModule;
  private readonly IActionProcessor _actionProcessor;
  private readonly IEditItemModule _editItem;

  public CloneActivityHandler(IItemTypeModule itemTypeModule,
    IActionProcessor actionProcessor,
    IEditItemModule editItem)
  {
    _itemTypeModule = itemTypeModule;
    _actionProcessor = actionProcessor;
    _editItem = editItem;
  }

  public WorkflowProcessActivity Invoke(CloneActivity action)
  {
    return Clone(action.Activity, action.ProcessId);
  }

  private WorkflowProcessActivity Clone(WorkflowProcessActivity activity, string processId)
  {
    // xDoc is shared by the relationship creation, the assignment and email copy steps and the
    // edit, and it is the document checked for faults afterwards.
    var xDoc = BaseXml.CreateNewXMLDocument();
    var editNode = BaseXml.CreateNewXMLDocument("<Item type='Workflow Process' action='edit' doGetItem='0' />");
    var itemNode = editNode.DocumentElement;
    itemNode.SetAttribute("id", processId);

    _itemTypeModule.CreateNewRelationship("Workflow Process Activity", itemNode, string.Empty, xDoc);

    var clonedActivityNode = (XmlElement) itemNode.SelectSingleNode("Relationships/Item[@type='Workflow Process Activity']/related_id/Item[@type='Activity']");
    string clonedActivityId = clonedActivityNode.GetAttribute("id");
    _actionProcessor.Process(new CopyFieldsToClonedActivity(activity.Id, clonedActivityNode));
    _actionProcessor.Process(new SetActivityClonedAs(activity.Id, clonedActivityId));
    _actionProcessor.Process(new CopyActivityRelationships(activity.Id, clonedActivityNode));
    _actionProcessor.Process(new CopyActivityAssignments(activity.Id, clonedActivityNode, xDoc));
    _actionProcessor.Process(new CopyAcitvityEmails(activity.Id, clonedActivityNode, xDoc));

    _editItem.EditItem(editNode, new EditItemInstructions(new UpdateItemInstructions()), xDoc);

    if (Soap.HasNonZeroFault(xDoc))
      throw new InnovatorServerException(xDoc);
    return _actionProcessor.Process<WorkflowProcessActivity>(new GetActivity(clonedActivityId));
  }
}
