/*
 * Copies the variables attached to a workflow map onto the new workflow process in a single step.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;

#nullable enable

namespace Aras.Server.Workflow.Process.Instantiation;

internal sealed class CopyWorkflowMapVariablesHandler : IActionHandler<CopyWorkflowMapVariables>
{
  private readonly ICacheItemType _cacheItemType;
  private readonly IActionProcessor _actionProcessor;

  public CopyWorkflowMapVariablesHandler(
    ICacheItemType cacheItemType,
    IActionProcessor actionProcessor)
  {
    _cacheItemType = cacheItemType;
    _actionProcessor = actionProcessor;
  }
  
  //The workflow map could have variables assigned to it. We need to copy
  //       these to the new workflow process.
  public void Invoke(CopyWorkflowMapVariables action)
  {
    // Unlike the activity and path copies, this call passes the process node and the map id
    // directly instead of a dictionary. It maps Workflow Map Variable templates to Workflow
    // Process Variable relationships.
    ItemTypeInfo itemTypeWfMapVar = _cacheItemType.GetItemType(CriteriaType.Name, "Workflow Map Variable");

    _actionProcessor.Process(
      new CopyRelationshipsFromTemplate(
        action.WorkflowProcess,
        action.WorkflowMapId,
        itemTypeWfMapVar,
        "Workflow Process Variable",
        string.Empty));
  }
}
