/*
 * Immutable mediator action that holds only a process id and is declared as IAction of
 * IInnovatorDataSet.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Starting.DataAccess;

public sealed record GetStartActivityDataSet(string ProcessId) : IAction<IInnovatorDataSet>;
