/*
 * Extracts the workflow map id as the inner text of the first WorkflowMap element anywhere in the
 * request document. It fails with a SOAP fault when no such element exists.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;

#nullable enable

namespace Aras.Server.Workflow.Process.Instantiation;

internal sealed class ParseWorkflowMapIdHandler : IActionHandler<ParseWorkflowMapId, string>
{
  private readonly IErrorLookup _errorLookup;

  public ParseWorkflowMapIdHandler(IErrorLookup errorLookup)
  {
    _errorLookup = errorLookup;
  }
  
  public string Invoke(ParseWorkflowMapId action)
  {
    var wfMapElement = (System.Xml.XmlElement)action.ItemDom.SelectSingleNode("//WorkflowMap")!;
    // The ! above only silences the nullable warning. SelectSingleNode can still return null, and
    // this check catches that before the fault is set and thrown.
    if(wfMapElement is null)
    {
      Soap.SetErrorMessage(
        action.ResponseDom,
        FaultCodes.Aras_GeneralServerFault,
        _errorLookup.Lookup("InstantiateWorkflow_implementation_FailedGetWFMap"),
        "Workflow: InstantiateWorkflow_implementation: SelectSingleNode of WorkflowMap returned Nothing.");
      throw new InnovatorServerException(action.ResponseDom);
    }
    
    return wfMapElement.InnerText;
  }
}
