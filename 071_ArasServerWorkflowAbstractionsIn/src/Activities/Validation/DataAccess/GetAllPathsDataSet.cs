/*
 * Action record holding one process id, typed as IAction over IInnovatorDataSet.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.DataAccess;

public sealed record GetAllPathsDataSet(string ProcessId) : IAction<IInnovatorDataSet>;
