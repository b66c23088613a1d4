/*
 * Adds one assigned activity to an in-basket response. It copies the activity item under the
 * response body. It then nests a Workflow Process item describing the attached item, and sets
 * assignee and assignment properties on the copied activity. Optimized mode leaves out the icon
 * and the locker's keyed name.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Activities;

#nullable enable

namespace Aras.Server.Workflow.InBasket.Activities
{
  internal sealed class AttachAssignedActivityToXmlHandler : IActionHandler<AttachAssignedActivityToXml>
  {
    public void Invoke(AttachAssignedActivityToXml action)
    {
      XmlElement currItem = action.Body;
      XmlDocument dom = action.OutDom;
      AssignedActivityInfo assignedActivity = action.AssignedActivity;

      // The item is deep-imported into the body's document before appending, because a node from
      // another document cannot be appended directly.
      XmlElement item = ((XmlElement)(currItem.AppendChild(currItem.OwnerDocument.ImportNode(action.Item, true))));
      // Elements are created from OutDom but appended under the imported item, so Body must belong
      // to OutDom for AppendChild to accept them.
      XmlElement wfRel = dom.CreateElement("WorkflowProcess");
      item.AppendChild(wfRel);
      XmlElement serverWfl = dom.CreateElement("Item");
      wfRel.AppendChild(serverWfl);
      // From here wfRel points at the inner Item, so the type, id and properties below land on it,
      // not on the WorkflowProcess wrapper.
      wfRel = serverWfl;
      wfRel.SetAttribute("type", "Workflow Process");
      wfRel.SetAttribute("id", assignedActivity.WorkflowId);
      XmlItem.SetItemProperty(wfRel, "name", assignedActivity.WorkflowName);
      XmlItem.SetItemProperty(wfRel, "attached_id", assignedActivity.ItemId);
      XmlItem.SetItemProperty(wfRel, "attached_type_id", assignedActivity.ItemTypeId);
      XmlItem.SetItemProperty(wfRel, "attached_type_name", assignedActivity.ItemTypeName);
      if (!action.Optimized)
      {
        // A null type icon falls back to the default file image.
        XmlItem.SetItemProperty(wfRel, "attached_type_icon", assignedActivity.ItemTypeIcon ?? "../images/File.svg");
      }
      XmlItem.SetItemProperty(item, "assignee", assignedActivity.Assignee);
      var assignmentId = XmlItem.SetItemProperty(item, "assignmentID", assignedActivity.AssignmentId);
      // locked_by_id is always written, as an empty string when nobody holds the lock.
      assignmentId.SetAttribute("locked_by_id", assignedActivity.LockedById ?? string.Empty);
      if (!action.Optimized)
      {
        assignmentId.SetAttribute("locked_by_kn", assignedActivity.LockedByKeyedName ?? string.Empty);
      }
    }
  }
}
