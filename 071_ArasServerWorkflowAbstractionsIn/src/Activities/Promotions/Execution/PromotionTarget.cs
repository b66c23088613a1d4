namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Promotions.Execution;

/// <summary>
/// Promotion target.
/// </summary>
/// <param name="InstanceId">The ID of the instance to be promoted.</param>
/// <param name="Role">A promotion transition role that determines the state in which an instance is promoted.</param>
/// <param name="State">Predefined state to which instance will be promoted</param>
public sealed record PromotionTarget(string InstanceId, string? Role, string? State);
