using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Promotions.Execution;

/// <summary>
/// Promotes source items with the corresponding state.
/// </summary>
public sealed record PromoteWorkflowSourceItems(IEnumerable<PromotionTarget> Promotions, string ItemTypeName) : IAction;
