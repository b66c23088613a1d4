/*
 * Wraps a map id, item type and item id into a SOAP request document and hands it to
 * InstantiateWorkflowByXml, whose results and faults go to the caller's OutDom.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Process;

namespace Aras.Server.Workflow.Process;

internal sealed class InstantiateWorkflowHandler : IActionHandler<InstantiateWorkflow>
{
    private readonly IActionProcessor _actionProcessor;

    public InstantiateWorkflowHandler(
        IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public void Invoke(InstantiateWorkflow action)
    {
        XmlDocument itemDom = BaseXml.CreateNewXMLDocument();
        XmlElement bodyElement = Soap.MakeBody(itemDom, false);

        XmlElement instWfElement = itemDom.CreateElement("InstantiateWorkflow");
        bodyElement.AppendChild(instWfElement);

        XmlElement instWfItemElement = instWfElement;
        // WorkflowMap is set on the InstantiateWorkflow element itself, and the target Item is
        // nested under that same element as a child.
        XmlItem.SetItemProperty(instWfItemElement, "WorkflowMap", action.WorkflowMapId);

        XmlElement itemElement = itemDom.CreateElement("Item");
        instWfItemElement.AppendChild(itemElement);
        itemElement.SetAttribute("type", action.TypeName);
        itemElement.SetAttribute("id", action.ItemId);

        _actionProcessor.Process(new InstantiateWorkflowByXml(
            itemDom,
            action.AdditionalParams,
            action.OutDom));
    }
}
