/*
 * Mediator request keyed by a source id whose reply is an LCMapsList.
 */
using Aras.Mediator;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Cache;

public sealed record GetLCMapsList(string SourceId) : IAction<LCMapsList>;
