/*
 * Adds an Activity Assignment item and returns it as read back from the database. An add request
 * is filled with only the values that were supplied, and the source activity's template variables
 * and tasks are copied into it before the item is added in one call. Any fault in the response
 * throws; otherwise the new id is taken from the response item and the assignment is loaded by
 * that id.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;
using Aras.Workflow;
using System.Xml;

namespace Aras.Server.Workflow.Assignments;

internal sealed class AddActivityAssignmentHandler : IActionHandler<AddActivityAssignment, ActivityAssignment>
{
  private readonly IActionProcessor _actionProcessor;
  private readonly ICacheItemType _cacheItemType;
  private readonly IAddItem _addItem;
  private readonly IErrorLookup _errorLookup;

  public AddActivityAssignmentHandler(IActionProcessor actionProcessor,
    ICacheItemType cacheItemType,
    IAddItem addItem,
    IErrorLookup errorLookup)
  {
    _actionProcessor = actionProcessor;
    _cacheItemType = cacheItemType;
    _addItem = addItem;
    _errorLookup = errorLookup;
  }

  public ActivityAssignment Invoke(AddActivityAssignment action)
  {
    return AddActivityAssignment(action.SourceId, action.RelatedId, action.EscalateTo, action.VotingWeight, action.IsRequired, action.IsDisabled);
  }

  private ActivityAssignment AddActivityAssignment(string sourceId, string relatedId, string escalateTo, string votingWeight, bool isRequired, string isDisabled)
  {
    XmlDocument resultXml = BaseXml.CreateNewXMLDocument();
    var xDoc = BaseXml.CreateNewXMLDocument("<Item type='Activity Assignment' action='add' doGetItem='0' />");
    var itemNode = xDoc.DocumentElement;

    // Null or empty strings are skipped, so that property is simply absent from the request.
    if (!string.IsNullOrEmpty(sourceId))
    {
      XmlItem.SetItemProperty(itemNode, "source_id", sourceId);
    }
    if (!string.IsNullOrEmpty(relatedId))
    {
      XmlItem.SetItemProperty(itemNode, "related_id", relatedId);
    }
    if (!string.IsNullOrEmpty(escalateTo))
    {
      XmlItem.SetItemProperty(itemNode, "escalate_to", escalateTo);
    }
    if (!string.IsNullOrEmpty(isDisabled))
    {
      XmlItem.SetItemProperty(itemNode, "is_disabled", isDisabled);
    }
    if (!string.IsNullOrEmpty(votingWeight))
    {
      XmlItem.SetItemProperty(itemNode, "voting_weight", votingWeight);
    }
    // A false isRequired writes nothing, so the request never sets is_required to 0 explicitly.
    if (isRequired)
    {
      XmlItem.SetItemProperty(itemNode, "is_required", "1");
    }

    // Activity Variable and Activity Task rows tied to sourceId are copied into the request as
    // value relationships before it is sent, so they are added together with the assignment.
    _actionProcessor.Process(new CopyRelationshipsFromTemplate(itemNode, sourceId, _cacheItemType.GetItemType(CriteriaType.Name, "Activity Variable"), "Activity Variable Value", "variable"));
    _actionProcessor.Process(new CopyRelationshipsFromTemplate(itemNode, sourceId, _cacheItemType.GetItemType(CriteriaType.Name, "Activity Task"), "Activity Task Value", "task"));

    _addItem.AddItem(xDoc, resultXml);

    if (Soap.HasAnyFault(resultXml))
      throw new InnovatorServerException(resultXml);

    string assignmentId = Soap.GetNotNullResponseItem(resultXml, _errorLookup).GetAttribute("id");

    return _actionProcessor.Process<ActivityAssignment>(new GetActivityAssignmentById(assignmentId));
  }
}
