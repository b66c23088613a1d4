/*
 * Builds the XML node of a new Workflow Process item from a Workflow Map. It creates a new item
 * node with a generated id in the response document and fetches the map's row. The map's
 * non-system property values are copied onto the node, and then name, sub_of and
 * copied_from_string are set. The finished node is returned to the caller.
 */
using System;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.DataAccess;

#nullable enable

namespace Aras.Server.Workflow.Process.Instantiation;

internal sealed class CreateNewWorkflowProcessHandler : IActionHandler<CreateNewWorkflowProcess, XmlElement>
{
  private readonly ICacheItemType _cacheItemType;
  private readonly ICacheProperties _cacheProperties;
  private readonly IGuidModule _guid;
  private readonly IErrorLookup _errorLookup;
  private readonly IActionProcessor _actionProcessor;

  public CreateNewWorkflowProcessHandler(
    ICacheItemType cacheItemType,
    ICacheProperties cacheProperties,
    IGuidModule guid,
    IErrorLookup errorLookup,
    IActionProcessor actionProcessor)
  {
    _cacheItemType = cacheItemType;
    _cacheProperties = cacheProperties;
    _guid = guid;
    _errorLookup = errorLookup;
    _actionProcessor = actionProcessor;
  }
  
  public XmlElement Invoke(CreateNewWorkflowProcess action)
  {
    //create new Workflow Process by cloning existing Workflow Map
    ItemTypeInfo itemType_WorkflowProcess = _cacheItemType.GetItemType(CriteriaType.Name, "Workflow Process");
    PropertiesList properties_WorkflowProcess = itemType_WorkflowProcess.GetProperties(_cacheProperties);
    XmlElement workflowProcessNode = XmlItem.CreateNewItem(
      action.ResponseDom,
      itemType_WorkflowProcess,
      properties_WorkflowProcess,
      _guid);

    // Fails through the error lookup when the new node has no id; this id also serves as the
    // fallback name below.
    string workflowProcessId = XmlItem.GetNotEmptyId(workflowProcessNode, _errorLookup);

    IInnovatorDataSet rs_wfm_clone = _actionProcessor.Process<IInnovatorDataSet>(
      new GetWorkflowMapForCopyDataSet(action.WorkflowMapId));

    // Runs before the explicit setters, so any name, sub_of or copied_from_string value copied
    // from the map is overwritten by the setters below.
    _actionProcessor.Process(
      new FillNodeWithNonSystemProps(
        (InnovatorDataSet)rs_wfm_clone,
        itemType_WorkflowProcess,
        workflowProcessNode));

    string name_for_wfp = action.NameForWorkflowProcess;
    // A given name is cut to at most 128 characters: a 200-character name keeps its first 128, and
    // a 40-character name is unchanged. A null or empty name falls back to the new process id.
    if(!string.IsNullOrEmpty(name_for_wfp))
    {
      name_for_wfp = name_for_wfp.Substring(
        0,
        Math.Min(128, name_for_wfp.Length));
    }
    else
    {
      name_for_wfp = workflowProcessId;
    }

    XmlItem.SetItemProperty(
      workflowProcessNode,
      "name",
      name_for_wfp);

    XmlItem.SetItemProperty(
      workflowProcessNode,
      "sub_of",
      action.SubOf);

    XmlItem.SetItemProperty(
      workflowProcessNode,
      "copied_from_string",
      action.WorkflowMapId);

    return workflowProcessNode;
  }
}
