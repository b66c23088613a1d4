/*
 * Mediator request keyed by one activity id string, whose declared result type is an
 * IInnovatorDataSet.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.DataAccess;

public sealed record GetProcessByActivityIdDataSet(
    string ActivityId) : IAction<IInnovatorDataSet>;
