/*
 * Action record holding one process id, typed as IAction over IInnovatorDataSet, with no other
 * members.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Initialization.DataAccess;

public sealed record GetAllProcessActivitiesDataSet(string ProcessId)
    : IAction<IInnovatorDataSet>;
