namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Promotions.Execution;

/// <summary>
/// Represents process information for promotion.
/// </summary>
/// <param name="SourceType">Type of promotion source item.</param>
/// <param name="SourceId">Id of promotion source item.</param>
public sealed record PromotionProcessInfo(string SourceType, string SourceId);
