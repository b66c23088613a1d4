/*
 * Immutable mediator request holding a single string, declared to yield a string result.
 */
using Aras.Mediator;


namespace Aras.Server.Client.Abstractions.Internal;

internal sealed record GetFavoriteItemsJSONByCategory(
	string FavoriteCategory
) : IAction<string>;
