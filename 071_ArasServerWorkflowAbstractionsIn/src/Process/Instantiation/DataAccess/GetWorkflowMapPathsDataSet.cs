/*
 * Mediator action carrying an array of activity template ids, whose handler returns an
 * IInnovatorDataSet.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation.DataAccess;

public sealed record GetWorkflowMapPathsDataSet(string[] ActivityTemplateIds) : IAction<IInnovatorDataSet>;
