using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Workflow;

/// <summary>
/// Starts the workflow of the given map for each item; sent when items reach a lifecycle state that
/// names a workflow.
/// </summary>
public sealed record StartWorkflowByMapId(ItemTypeInfo ItemTypeInfo, IList<string> IdList, string WorkflowMapId) : IAction;
