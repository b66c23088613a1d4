using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process;

namespace Aras.Server.Workflow.Process;

/// <summary>
/// Stops at the first failing item by throwing; processes already created and started for earlier
/// ids remain.
/// </summary>
internal sealed class StartWorkflowByMapIdHandler : IActionHandler<StartWorkflowByMapId>
{
    private readonly IErrorLookup _errorLookup;
    private readonly IActionProcessor _actionProceccor;

    public StartWorkflowByMapIdHandler(
        IErrorLookup errorLookup,
        IActionProcessor actionProceccor)
    {
        _errorLookup = errorLookup;
        _actionProceccor = actionProceccor;
    }

    /// <summary>
    /// Starts the named workflow for all of the supplied item IDs.
    /// </summary>
    /// <param name="action">Parameters needed to start an named workflow (including item ID, workflow map id).</param>
    public void Invoke(StartWorkflowByMapId action)
    {
        foreach (string itemId in action.IdList)
        {
            var startNamedDom = BaseXml.CreateNewXMLDocument();
            var itemDom = BaseXml.CreateNewXMLDocument();
            itemDom.LoadXml("<Item type=\"" + action.ItemTypeInfo.Name + "\" id=\"" + itemId + "\" WorkflowMapId=\"" + action.WorkflowMapId + "\" />");

            // Start the workflow
            _actionProceccor.Process(new StartNamedWorkflow(itemDom, startNamedDom));
            // The relationship add result is needed next, so any fault is thrown here.
            if (Soap.HasAnyFault(startNamedDom))
            {
                throw new InnovatorServerException(startNamedDom);
            }

            // get the process id and start the process
            itemDom.LoadXml("<Item type=\"Workflow Process\" id=\"" +
                XmlItem.GetItemProperty(Soap.GetNotNullResponseItem(startNamedDom, _errorLookup), "related_id") + "\" />");
            var startWfDom = BaseXml.CreateNewXMLDocument();
            _actionProceccor.Process(new StartWorkflow(itemDom, startWfDom));
            if (Soap.HasAnyFault(startWfDom))
            {
                throw new InnovatorServerException(startWfDom);
            }
        }
    }
}
