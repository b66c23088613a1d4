/*
 * Mediator action carrying one workflow map id, whose handler returns an IInnovatorDataSet result.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.DataAccess;

public sealed record GetWorkflowMapForCopyDataSet(string WorkflowMapId) : IAction<IInnovatorDataSet>;
