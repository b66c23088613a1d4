/*
 * Mediator request keyed by a source id whose reply is an LCStatesList.
 */
using Aras.Mediator;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Cache;

public sealed record GetLCStatesList(string SourceId) : IAction<LCStatesList>;
