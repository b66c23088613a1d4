/*
 * Starts a named workflow for one item in two steps. InstantiateWorkflow first creates a process
 * from the map named by the item's WorkflowMapId attribute. A Workflow relationship from the item
 * to that process is then added. Errors are written into responseDom rather than thrown, and each
 * failed step ends the method. StartWorkflowByMapIdHandler reads related_id from the resulting
 * response to find the process.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process;

namespace Aras.Server.Workflow.Process;

internal sealed class StartNamedWorkflowHandler : IActionHandler<StartNamedWorkflow>
{
    private readonly IErrorLookup _errorLookup;
    private readonly ICacheItemType _cacheItemType;
    private readonly IAddItem _addItem;
    private readonly IActionProcessor _actionProcessor;

    public StartNamedWorkflowHandler(
        IErrorLookup errorLookup,
        ICacheItemType cacheItemType,
        IAddItem addItem,
        IActionProcessor actionProcessor)
    {
        _errorLookup = errorLookup;
        _cacheItemType = cacheItemType;
        _addItem = addItem;
        _actionProcessor = actionProcessor;
    }

    public void Invoke(StartNamedWorkflow action)
    {
        Invoke(action.ItemDom, action.OutDom);
    }

    private void Invoke(XmlDocument itemDom, XmlDocument responseDom)
    {
        XmlElement itemNode = Soap.GetNotNullRequestItem(itemDom, _errorLookup);

        string itemId = XmlItem.GetNotEmptyId(itemNode, _errorLookup);
        var itemTypeInfo = _cacheItemType.GetItemType(itemNode);
        string itemType = itemTypeInfo.Name;

        // The attribute is looked up by its exact name; if it is absent, a general server fault is
        // written to the response instead of an exception being thrown.
        XmlAttribute? attr = (XmlAttribute?)itemNode.Attributes!.GetNamedItem("WorkflowMapId");
        if (attr == null)
        {
            string msgErr = _errorLookup.Lookup("StartNamedWorkflow_InternalError");
            Soap.SetErrorMessage(
                responseDom,
                FaultCodes.Aras_GeneralServerFault,
                msgErr,
                "Workflow: StartNamedWorkflow:  WorkflowMapId expected");
            return;
        }

        // Instantiate the workflow map
        _actionProcessor.Process(new InstantiateWorkflow(attr.InnerText, itemType, itemId, responseDom));
        if (Soap.HasAnyFault(responseDom))
        {
            return;
        }

        // The new process id is taken from the instantiation response before itemDom is reloaded
        // below, which discards the caller's original request item.
        XmlElement newWorkflowProcessItem = Soap.GetNotNullResponseItem(responseDom, _errorLookup);

        // Relate the new process to the item
        itemDom.LoadXml(@"<Item type='Workflow' action='add'>" +
            "<source_id>" + itemId + "</source_id>" +
            "<related_id>" + newWorkflowProcessItem.GetAttribute("id") + "</related_id>" +
            "<source_type>" + itemTypeInfo.Id + "</source_type>" +
            "</Item>");

        _addItem.AddItem(itemDom, responseDom);
    }
}
