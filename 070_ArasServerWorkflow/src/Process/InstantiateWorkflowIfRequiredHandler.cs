/*
 * Creates and possibly starts a workflow for an item when its item type has a default workflow.
 * The process is instantiated into a private response document. A Workflow relationship from the
 * item to the process is then built and passed through SkipItem. The process is started only when
 * that gate reports no fault and the instantiation marked it with wf_is_default "1". Item types
 * without a default workflow return at once with no effect.
 */
using System;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process;

namespace Aras.Server.Workflow.Process;

internal sealed class InstantiateWorkflowIfRequiredHandler : IActionHandler<InstantiateWorkflowIfRequired>
{
    private readonly ICacheWorkflow _cacheWorkflow;
    private readonly IErrorLookup _errorLookup;
    private readonly IItemTypeModule _itemTypeModule;
    private readonly ISkipItemModule _skipItem;
    private readonly IActionProcessor _actionProcessor;

    public InstantiateWorkflowIfRequiredHandler(
        ICacheWorkflow cacheWorkflow,
        IErrorLookup errorLookup,
        IItemTypeModule itemTypeModule,
        ISkipItemModule skipItem,
        IActionProcessor actionProcessor)
    {
        _cacheWorkflow = cacheWorkflow;
        _errorLookup = errorLookup;
        _itemTypeModule = itemTypeModule;
        _skipItem = skipItem;
        _actionProcessor = actionProcessor;
    }

    public void Invoke(InstantiateWorkflowIfRequired action)
    {
        InstantiateWorkflowIfRequired(action.ItemTypeInfo, action.ItemId);
    }

    private void InstantiateWorkflowIfRequired(ItemTypeInfo itemTypeInfo, string itemId)
    {
        // get the default workflow (if there is one)
        // and create a new instance
        string defaultWorkflowId = _cacheWorkflow.GetDefaultWorkflow(itemTypeInfo.Id);
        if (string.IsNullOrEmpty(defaultWorkflowId))
        {
            return;
        }

        XmlDocument responseDom = BaseXml.CreateNewXMLDocument();
        _actionProcessor.Process(new InstantiateWorkflow(defaultWorkflowId, itemTypeInfo.Name, itemId, responseDom));
        // A fault from the instantiation is thrown as an exception carrying the whole response, so
        // nothing past this point runs.
        if (Soap.HasNonZeroFault(responseDom))
        {
            throw new InnovatorServerException(responseDom);
        }

        XmlElement newWorkflowProcessItem = Soap.GetNotNullResponseItem(responseDom, _errorLookup);
        // wf_is_default is the attribute InstantiateWorkflowByXml sets on the added process item;
        // an absent attribute reads as an empty string.
        string isDefault = newWorkflowProcessItem.GetAttribute("wf_is_default");
        string newProcessId = newWorkflowProcessItem.GetAttribute("id");

        // relationship
        XmlElement sourceDom = BaseXml.CreateNewXMLDocument($"<Item type='{itemTypeInfo.Name}' id='{itemId}' />").DocumentElement!;
        XmlElement newRelationship = _itemTypeModule.CreateNewRelationship(
            "Workflow",
            sourceDom,
            newProcessId,
            responseDom);
        XmlItem.SetItemProperty(newRelationship, "source_type", itemTypeInfo.Id);
        // Both properties are set before sourceDom is deep-copied into addDom below, since later
        // edits to the original would not reach the copy.
        XmlItem.SetItemProperty(newRelationship, "sort_order", "128");

        XmlDocument addDom = BaseXml.CreateNewXMLDocument();
        // ImportNode is needed because sourceDom belongs to another XmlDocument, and appending it
        // directly would throw.
        addDom.AppendChild(addDom.ImportNode(sourceDom, true));

        XmlDocument gateDom = BaseXml.CreateNewXMLDocument();
        _skipItem.SkipItem(addDom, gateDom);
        // A fault from SkipItem ends the method quietly: no exception is thrown, and the process
        // is not started.
        if (Soap.HasNonZeroFault(gateDom))
        {
            return;
        }

        // The comparison is ordinal, so only the exact text "1" starts the process.
        if (!string.Equals(isDefault, "1", StringComparison.Ordinal))
        {
            return;
        }

        // responseDom is reused as the StartWorkflow request, replacing the instantiation response
        // with a bare Workflow Process item; StartWorkflow's own output goes to a new document
        // that is not inspected.
        responseDom.LoadXml("<Item type='Workflow Process' id='" + newProcessId + "' />");
        _actionProcessor.Process(new StartWorkflow(responseDom, BaseXml.CreateNewXMLDocument()));
    }
}
