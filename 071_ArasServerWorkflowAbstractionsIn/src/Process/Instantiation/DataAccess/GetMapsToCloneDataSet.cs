/*
 * Mediator action carrying a workflow map id and an item type id, answered with an
 * IInnovatorDataSet.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.DataAccess;

public sealed record GetMapsToCloneDataSet(string WorkflowMapId, string ItemTypeId) : IAction<IInnovatorDataSet>;
