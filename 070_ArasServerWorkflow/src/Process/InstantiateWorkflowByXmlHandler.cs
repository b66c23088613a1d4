/*
 * Creates a new Workflow Process item from a workflow map, sending each step through the action
 * processor and writing results and faults into the caller's responseDom. The map id and item info
 * are read from itemDom first, because every later step needs them. The new process element is
 * created next, and its activities are gathered into a dictionary that the relationship,
 * assignment and path copies all work on. Map variables are then copied, and the finished element
 * is added.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;

namespace Aras.Server.Workflow.Process;

internal sealed class InstantiateWorkflowByXmlHandler : IActionHandler<InstantiateWorkflowByXml>
{
    private readonly IErrorLookup _errorLookup;
    private readonly IAddItem _addItem;
    private readonly IActionProcessor _actionProcessor;

    public InstantiateWorkflowByXmlHandler(
        IErrorLookup errorLookup,
        IAddItem addItem,
        IActionProcessor actionProcessor)
    {
        _errorLookup = errorLookup;
        _addItem = addItem;
        _actionProcessor = actionProcessor;
    }

    public void Invoke(InstantiateWorkflowByXml action)
    {
        InstantiateWorkflowImplementation(
            action.ItemDom,
            action.AdditionalParams,
            action.ResponseDom);
    }

    private void InstantiateWorkflowImplementation(
        XmlDocument itemDom,
        IDictionary<string, string>? additionalParams,
        XmlDocument responseDom)
    {
        // Following code is parsing 'additionalParams' parameter
        string newProcessName = string.Empty;
        string parentActivity = string.Empty;
        if (additionalParams != null)
        {
            // TryGetValue sets its out argument to null when the key is absent, so a missing key
            // leaves null here rather than the empty initial value.
            additionalParams.TryGetValue("NewProcessName", out newProcessName);
            additionalParams.TryGetValue("ParentActivity", out parentActivity);
        }

        // Following code is reading XML which was passed to us via 'itemDom' parameter for the workflow definition
        string workflowMapId = _actionProcessor.Process(
            new ParseWorkflowMapId(itemDom, responseDom));

        // Item info comes before the name fallback because KeyedName supplies the default name,
        // and ItemTypeId and TeamId feed later steps.
        var instantiationItemInfo = _actionProcessor.Process(new GetInstanitationProcessItemInfo(itemDom));
        // An empty or missing NewProcessName falls back to the item's KeyedName, and to an empty
        // string when that is null too.
        if (string.IsNullOrEmpty(newProcessName))
        {
            newProcessName = instantiationItemInfo.KeyedName ?? string.Empty;
        }

        // wmIsDefault is read now but used only at the end, as the wf_is_default attribute on the
        // added item.
        string wmIsDefault = _actionProcessor.Process(
            new GetFirstMapToCloneIsDefault(
                workflowMapId,
                instantiationItemInfo.ItemTypeId,
                responseDom));

        XmlElement newWorkflowMap = _actionProcessor.Process(
            new CreateNewWorkflowProcess(
                workflowMapId,
                newProcessName,
                parentActivity,
                responseDom));

        // Copying wf activities
        Dictionary<string, XmlElement> newWorkflowActDictionary = _actionProcessor.Process(
            new GetActivitiesDictionary(workflowMapId, newWorkflowMap, responseDom));

        _actionProcessor.Process(new CopyActivityRelationshipsFromTemplate(newWorkflowActDictionary));

        _actionProcessor.Process(new CopyAssignments(newWorkflowActDictionary, instantiationItemInfo.TeamId));

        // Paths are copied only when the map yielded at least one activity.
        if (newWorkflowActDictionary.Keys.Count > 0)
        {
            _actionProcessor.Process(new CopyWorkflowMapPathsFromTemplate(
                newWorkflowActDictionary,
                responseDom));
        }

        // Workflow Map Variables
        _actionProcessor.Process(new CopyWorkflowMapVariables(newWorkflowMap, workflowMapId));

        // Now add the new Workflow Process
        var addDom = BaseXml.CreateNewXMLDocument(newWorkflowMap.OuterXml);

        // The add is built from newWorkflowMap's XML after every copy step, so whatever those
        // steps wrote into that element is included.
        _addItem.AddItem(addDom, responseDom);
        // On a fault the response stays as the add left it, and wf_is_default is not set.
        if (Soap.HasAnyFault(responseDom))
        {
            return;
        }

        XmlElement newProcessItem = Soap.GetNotNullResponseItem(responseDom, _errorLookup);
        // InstantiateWorkflowIfRequiredHandler reads this attribute back and starts the process
        // only when it equals "1".
        newProcessItem.SetAttribute("wf_is_default", wmIsDefault);
    }
}
