/*
 * Action record holding one process id, typed as IAction over a List of ActivityValidationWrap.
 */
using Aras.Mediator;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Initialization;

public sealed record GetAllActivities(string ProcessId) : IAction<List<ActivityValidationWrap>>;
