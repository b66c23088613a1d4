/*
 * Checks that a workflow map may be cloned for a given item type and returns its is_default value.
 * The query of maps to clone is filtered by both the map id and the item type id. An empty result
 * means the map is not allowed: a SOAP fault is written into the response document and an
 * exception is thrown.
 */
using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.DataAccess;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

#nullable enable

namespace Aras.Server.Workflow.Process.Instantiation;

internal sealed class GetFirstMapToCloneIsDefaultHandler
  : IActionHandler<GetFirstMapToCloneIsDefault, string>
{
  private readonly IActionProcessor _actionProcessor;
  private readonly IErrorLookup _errorLookup;

  public GetFirstMapToCloneIsDefaultHandler(
    IActionProcessor actionProcessor,
    IErrorLookup errorLookup)
  {
    _actionProcessor = actionProcessor;
    _errorLookup = errorLookup;
  }
  
  public string Invoke(GetFirstMapToCloneIsDefault action)
  {
    IInnovatorDataSet wfmMapsToCloneDataSet = _actionProcessor.Process<IInnovatorDataSet>(
      new GetMapsToCloneDataSet(action.WorkflowMapId, action.ItemTypeId));

    if(wfmMapsToCloneDataSet.Eof) {
      Soap.SetErrorMessage(
        action.ResponseDom,
        FaultCodes.Aras_GeneralServerFault,
        _errorLookup.Lookup("InstantiateWorkflow_implementation_WFNotAllowed"));
      throw new InnovatorServerException(action.ResponseDom);
    }

    // Reads is_default from the current, first row as a string.
    return wfmMapsToCloneDataSet["is_default", "0"]?.ToString()!;
  }
}
