/*
 * A request keyed by one process id and typed to return an IInnovatorDataSet.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.DataAccess;

public sealed record GetProcessSourceInfoDataSet(string ProcessId) : IAction<IInnovatorDataSet>;
