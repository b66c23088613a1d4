/*
 * Mediator action carrying a single workflow map id, whose handler returns an IInnovatorDataSet.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.DataAccess;

public sealed record GetActivityTemplateDataSet(string WorkflowMapId) : IAction<IInnovatorDataSet>;
