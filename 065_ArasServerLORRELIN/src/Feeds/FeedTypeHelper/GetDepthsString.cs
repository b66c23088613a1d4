using Aras.Mediator;

namespace Aras.Server.Lorrelin.Feeds.FeedTypeHelper;

/// <summary>
/// An action for calculating the necessary depth for the Item.
/// </summary>
/// <param name="IsItemDepthRequired">Flag which indicates whether item depth is required.</param>
/// <param name="IsFileDepthRequired">Flag which indicates whether file depth is required.</param>
internal sealed record GetDepthsString(
	bool IsItemDepthRequired,
	bool IsFileDepthRequired) : IAction<string>;
