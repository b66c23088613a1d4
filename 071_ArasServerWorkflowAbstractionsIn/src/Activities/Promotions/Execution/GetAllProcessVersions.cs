/*
 * Action record holding one workflow process id, typed as IAction over PromotionProcessInfo
 * sequences.
 */
using Aras.Mediator;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Promotions.Execution;

public sealed record GetAllProcessVersions(string WorkflowProcessId)
    : IAction<IEnumerable<PromotionProcessInfo>>;
